/*
 * Links a record Id to a goods ID, a shop ID and a platform name string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class GoodsInfoModel
    {
        public long? GoodsId { get; set; }
        public string GoodsPlatform { get; set; }
        public long? Id { get; set; }
        public long? ShopId { get; set; }
    }
}
