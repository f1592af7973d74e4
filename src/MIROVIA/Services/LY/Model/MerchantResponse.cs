/*
 * Holds two strings, outTradeNo and pno.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class MerchantResponse
    {
        public string outTradeNo { get; set; }
        public string pno { get; set; }
    }
}
