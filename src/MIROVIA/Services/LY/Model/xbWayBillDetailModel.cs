namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单明细模型
    /// </summary>
    public class xbWayBillDetailModel
    {
        /// <summary>
        /// Account
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// IsCabinet
        /// </summary>
        public string IsCabinet { get; set; }

        /// <summary>
        /// PaymentStatus
        /// </summary>
        public string PaymentStatus { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// ShipAddress
        /// </summary>
        public string ShipAddress { get; set; }

        /// <summary>
        /// ShipToContact
        /// </summary>
        public string ShipToContact { get; set; }

        /// <summary>
        /// ShipToPostCode
        /// </summary>
        public string ShipToPostCode { get; set; }

        /// <summary>
        /// ShipToTel
        /// </summary>
        public string ShipToTel { get; set; }

        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
    }
}
