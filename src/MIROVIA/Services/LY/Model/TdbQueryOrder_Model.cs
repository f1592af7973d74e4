/*
 * Carries only an order number, used to look up an order.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class TdbQueryOrder_Model
    {
        public string order_number { get; set; }
    }
}
