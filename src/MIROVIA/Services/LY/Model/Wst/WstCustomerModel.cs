namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// 推送WST的客户（含唛头收货地址）
    /// </summary>
    public class WstCustomerModel
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// 客户邮箱
        /// </summary>
        public string CustomerEmail { get; set; }
        /// <summary>
        /// 收货电话
        /// </summary>
        public string ShipToTel { get; set; }
        /// <summary>
        /// 收货公司
        /// </summary>
        public string ReceveCompany { get; set; }
        /// <summary>
        /// 收货地址
        /// </summary>
        public string ShipToAddr { get; set; }
        /// <summary>
        /// 收货联系人
        /// </summary>
        public string ShipToContact { get; set; }
        /// <summary>
        /// 收货城市
        /// </summary>
        public string ShipToCity { get; set; }
        /// <summary>
        /// 收货邮编
        /// </summary>
        public string ShipToPostCode { get; set; }
        /// <summary>
        /// 收货省/州
        /// </summary>
        public string ShipToState { get; set; }
        /// <summary>
        /// 推送失败次数
        /// </summary>
        public int? PushFailCount { get; set; }
        /// <summary>
        /// 是否已推送
        /// </summary>
        public int? IsPush { get; set; }
        /// <summary>
        /// 唛头ID
        /// </summary>
        public string MarkId { get; set; }
    }
}
