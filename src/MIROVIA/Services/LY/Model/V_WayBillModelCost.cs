namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单成本查询
    /// </summary>
    public class V_WayBillModelCost : BaseModel
    {
        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }
        public string IsSetFreight { get; set; }
    }
}
