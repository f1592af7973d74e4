/*
 * Holds one delivery-company receipt: ids paired with display names for delivery, currency and
 * account, the amount, and status fields, all as nullable ids or strings.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送公司收款单
    /// </summary>
    public class ReceiptDeliveryModel : BaseModel
    {
        public long? Id { get; set; }
        public string Number { get; set; }
        public long? DeliveryId { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryNumber { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string SysmBOL { get; set; }
        /// <summary>
        /// Amount is a nullable decimal, while AmountRange is kept as a separate string; neither is
        /// derived from the other here.
        /// </summary>
        public decimal? Amount { get; set; }
        public string AmountRange { get; set; }
        public long? AccountId { get; set; }
        public string AccountName { get; set; }
        public string PaidDate { get; set; }
        public string FileName { get; set; }
        public string Status { get; set; }
        public string CancelStatus { get; set; }
        public string AuditStatus { get; set; }
        public string Remarks { get; set; }
        public string platform { get; set; }
    }
}
