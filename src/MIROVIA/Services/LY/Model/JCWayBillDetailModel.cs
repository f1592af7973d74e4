namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 井程运单明细模型
    /// </summary>
    public class JCWayBillDetailModel
    {
        /// <summary>
        /// 申报价值
        /// </summary>
        public decimal? ActualDeclaredValue { get; set; }

        /// <summary>
        /// 实付款
        /// </summary>
        public decimal? ActualPayment { get; set; }

        /// <summary>
        /// Height_V
        /// </summary>
        public string Height_V { get; set; }

        /// <summary>
        /// Length_V
        /// </summary>
        public string Length_V { get; set; }

        /// <summary>
        /// QTY_V
        /// </summary>
        public int? QTY_V { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// Remarks_V
        /// </summary>
        public string Remarks_V { get; set; }

        /// <summary>
        /// Volume_V
        /// </summary>
        public string Volume_V { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }

        /// <summary>
        /// Weight_V
        /// </summary>
        public string Weight_V { get; set; }

        /// <summary>
        /// Width_V
        /// </summary>
        public string Width_V { get; set; }
    }
}
