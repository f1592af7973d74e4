namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 应付费用
    /// </summary>
    public class PaymentInfoModel
    {
        public decimal? Amount { get; set; }
        public string CreateDate { get; set; }
        public decimal? ExchangeRate { get; set; }
        public long? Id { get; set; }
        public long? StatementId { get; set; }
        public string AuditStatus { get; set; }
        public int? CalculateType { get; set; }
        public decimal? ChargeQuantity { get; set; }
        public long? ChargeUnit { get; set; }
        public long? ContainerId { get; set; }
        public long? CreaterId { get; set; }
        public long? CurrencyId { get; set; }
        public long? ExpenseTypeId { get; set; }
        public string HappenDate { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Number { get; set; }
        public string ReceiveType { get; set; }
        public string Remarks { get; set; }
        public long? ServersId { get; set; }
        public decimal? UnitPrice { get; set; }
    }
}
