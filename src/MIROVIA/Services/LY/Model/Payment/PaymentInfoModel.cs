namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 应付费用
    /// </summary>
    public class PaymentInfoModel
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 对账单Id
        /// </summary>
        public long? StatementId { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }
        /// <summary>
        /// 计算方式
        /// </summary>
        public int? CalculateType { get; set; }
        /// <summary>
        /// 计费数量
        /// </summary>
        public decimal? ChargeQuantity { get; set; }
        /// <summary>
        /// 计费单位
        /// </summary>
        public long? ChargeUnit { get; set; }
        /// <summary>
        /// 柜子Id
        /// </summary>
        public long? ContainerId { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 费用类型
        /// </summary>
        public long? ExpenseTypeId { get; set; }
        /// <summary>
        /// 发生日期
        /// </summary>
        public string HappenDate { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public string ModifyDate { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 收付类型
        /// </summary>
        public string ReceiveType { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 服务商
        /// </summary>
        public long? ServersId { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
    }
}
