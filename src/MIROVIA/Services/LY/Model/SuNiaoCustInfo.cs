/*
 * Holds a customer ID and a key as two plain strings.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class SuNiaoCustInfo
    {
        public string CusID { get; set; }
        public string Key { get; set; }
    }
}
