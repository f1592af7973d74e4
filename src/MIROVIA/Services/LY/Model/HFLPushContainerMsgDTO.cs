namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 预装柜时推送的柜号信息
    /// </summary>
    public class HFLPushContainerMsgDTO
    {
        /// <summary>
        /// 柜子内部编号
        /// </summary>
        public string InsideNo { get; set; }

        /// <summary>
        /// 渠道英文名
        /// </summary>
        public string ShippingChannelEname { get; set; }
    }
}
