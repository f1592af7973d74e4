namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 应收明细
    /// </summary>
    public class ReceivableData
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }
        public decimal? ChargeQuantity { get; set; }
        public long? ChargeUnit { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        public decimal? ExchangeRate { get; set; }
        public long? ExpenseTypeId { get; set; }
        public string HappenDate { get; set; }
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
        public string ReceiveType { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }

        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }

        /// <summary>
        /// 运单体积ID
        /// </summary>
        public string VolumeId { get; set; }
    }
}
