/*
 * Holds one string, merchant_order_number, named as written.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Reference
    {
        public string merchant_order_number { get; set; }
    }
}
