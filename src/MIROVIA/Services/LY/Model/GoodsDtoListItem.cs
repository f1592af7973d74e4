/*
 * Holds one goods entry with English and Chinese names, a decimal quantity and a goods value.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class GoodsDtoListItem
    {
        public decimal? goodsValue { get; set; }
        public string name { get; set; }
        public string nameCh { get; set; }
        public decimal? quantity { get; set; }
    }
}
