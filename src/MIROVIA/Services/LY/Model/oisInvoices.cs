/*
 * Invoice line with descrName and eDescrNamee names, plus nullable decimal price and quantity.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class oisInvoices
    {
        public string descrName { get; set; }
        public string eDescrNamee { get; set; }
        public decimal? price { get; set; }
        public decimal? qty { get; set; }
    }
}
