namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单成本
    /// </summary>
    public class WayBillCostModel
    {
        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public string ModifyDate { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
