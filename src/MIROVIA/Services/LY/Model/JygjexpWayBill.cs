/*
 * Pairs a code string with a key string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JygjexpWayBill
    {
        public string code { get; set; }
        public string key { get; set; }
    }
}
