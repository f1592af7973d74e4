/*
 * Holds a single nullable long, 客户Id.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class 购物车信息
    {
        public long? 客户Id { get; set; }
    }
}
