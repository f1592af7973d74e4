namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 渠道
    /// </summary>
    public class ShippingChannelModel
    {
        public int? BillingMethod { get; set; }
        public int? CalRadio { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        public decimal? MinVolume { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string Number { get; set; }
    }
}
