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
    }
}
