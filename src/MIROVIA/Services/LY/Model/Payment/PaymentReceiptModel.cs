using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 付款记录
    /// </summary>
    public class PaymentReceiptModel : BaseModel
    {
        public long? AccountId { get; set; }
        public decimal? Amount { get; set; }
        public string AuditStatus { get; set; }
        public string CancelStatus { get; set; }
        public long? CompanyId { get; set; }
        public long? CreaterId { get; set; }
        public long? CurrencyId { get; set; }
        public decimal? ExchangeRate { get; set; }
        public long? Id { get; set; }
        public string Marks { get; set; }
        public long? OffsetId { get; set; }
        public string PayType { get; set; }
        public List<PaymentWaterListModel> PaymentWaterList { get; set; }
        public decimal? RechargeAmount { get; set; }
        public long? RechargeCurrencyId { get; set; }
        public string SerialNumber { get; set; }
        public long? ServersId { get; set; }
        public long? StatementId { get; set; }
        public List<P_WaterListModel> WaterList { get; set; }
        public string platform { get; set; }
    }
}
