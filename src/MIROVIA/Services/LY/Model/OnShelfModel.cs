using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递上架
    /// </summary>
    public class OnShelfModel
    {
        public List<ExpressModel> ExpressCollection { get; set; }
        public string ShelfNO { get; set; }
    }
}
