using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单体积行的品名
    /// </summary>
    public class WAYBILL_V
    {
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 英文品名
        /// </summary>
        public string GoodsENName { get; set; }
    }
}
