namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递渠道
    /// </summary>
    public class V_ShippingChannelModel : BaseModel
    {
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 渠道编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 渠道名称
        /// </summary>
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// 货物性质ID
        /// </summary>
        public long? GoodsNatureId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 禁用状态
        /// </summary>
        public string ForbidStatus { get; set; }
        /// <summary>
        /// GoodsNatureIds
        /// </summary>
        public string GoodsNatureIds { get; set; }
    }
}
