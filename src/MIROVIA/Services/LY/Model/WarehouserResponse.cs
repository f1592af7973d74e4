using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// FlashExpress 仓库
    /// </summary>
    public class WarehouserResponse
    {
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string warehouseNo { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string name { get; set; }
    }
}
