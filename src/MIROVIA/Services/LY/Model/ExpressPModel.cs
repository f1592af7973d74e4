using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递商品
    /// </summary>
    public class ExpressPModel
    {
        public string ProductName { get; set; }
        public decimal? QTY { get; set; }
        public decimal? UnitPrice { get; set; }
    }
}
