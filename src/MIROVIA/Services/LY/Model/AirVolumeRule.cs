using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 空运体积重规则
    /// </summary>
    public class AirVolumeRule
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
        /// <summary>
        /// 目的国ID
        /// </summary>
        public long? PortId { get; set; }
        /// <summary>
        /// 体积重系数
        /// </summary>
        public decimal CalRadio { get; set; }
        /// <summary>
        /// 计费方式（半抛等）
        /// </summary>
        public string ChargingMode { get; set; }
        /// <summary>
        /// 免抛重量
        /// </summary>
        public decimal FreeWeight { get; set; }
    }
}
