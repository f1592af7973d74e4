/*
 * Holds a paired nameCn and nameEn, both optional and unchecked strings.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DeclareProductInfo
    {
        public string nameCn { get; set; }
        public string nameEn { get; set; }
    }
}
