namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单报关模型
    /// </summary>
    public class WayBillDeclarationModel
    {
        /// <summary>
        /// 实付款
        /// </summary>
        public decimal? ActualPayment { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 计费体积
        /// </summary>
        public decimal? ChargeVolume { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public string Consignees { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// PaymentMethod
        /// </summary>
        public string PaymentMethod { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// 运单备注
        /// </summary>
        public string Remarks_yd { get; set; }

        /// <summary>
        /// 账单备注
        /// </summary>
        public string Remarks_zd { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
    }
}
