/*
 * Pairs one goods name with a decimal quantity.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Goods_infoItem
    {
        public string goods_name { get; set; }
        public decimal? qty { get; set; }
    }
}
