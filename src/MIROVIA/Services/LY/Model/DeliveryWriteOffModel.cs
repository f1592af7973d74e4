/*
 * Row for a waybill awaiting write-off against a delivery company, carrying the company, the
 * waybill's numbers and status, its key dates as strings, the currency, and the amounts with a
 * write-off status.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送公司待核销运单
    /// </summary>
    public class DeliveryWriteOffModel
    {
        public long? Id { get; set; }
        public long? DeliveryId { get; set; }
        public string DeliveryName { get; set; }
        public string WayBillNumber { get; set; }
        public string InsideNO { get; set; }
        public string TrackNo { get; set; }
        public string WayBillStatus { get; set; }
        public string WayBillStorageDate { get; set; }
        public string LoadingDate { get; set; }
        public string DeliveryDate { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyNumber { get; set; }
        public string SysmBOL { get; set; }
        public decimal? TotalAmount { get; set; }
        public decimal? CurrentWriteOffAmount { get; set; }
        /// <summary>
        /// Nothing here derives BalanceAmount from TotalAmount and CurrentWriteOffAmount; each of
        /// the three is set on its own.
        /// </summary>
        public decimal? BalanceAmount { get; set; }
        public string WriteOffStatus { get; set; }
    }
}
