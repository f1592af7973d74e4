/*
 * Holds a company balance row. Id is a string while CurrencyId is numeric, and BalanceAmount stays
 * null when unset.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送公司余额
    /// </summary>
    public class DeliveryBalanceModel
    {
        public string Id { get; set; }
        public string CompanyName { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyNumber { get; set; }
        public string SysmBOL { get; set; }
        public decimal? BalanceAmount { get; set; }
    }
}
