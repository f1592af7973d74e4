using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单所在集装箱
    /// </summary>
    public class WayBillContainerModel
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// 柜号
        /// </summary>
        public string ExternalNO { get; set; }
        /// <summary>
        /// 提单号
        /// </summary>
        public string TitleNO { get; set; }
        /// <summary>
        /// 内部编号
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// 预计到港日期
        /// </summary>
        public DateTime? EstimatedArrivalDate { get; set; }
        /// <summary>
        /// 预计送达日期
        /// </summary>
        public DateTime? ExpectedDeliveryDate { get; set; }
        /// <summary>
        /// 装柜日期
        /// </summary>
        public DateTime? LoadingDate { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public decimal? QTY { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// 货值
        /// </summary>
        public decimal? GoodsValue { get; set; }
        /// <summary>
        /// 最新轨迹
        /// </summary>
        public string NewTrack { get; set; }
    }
}
