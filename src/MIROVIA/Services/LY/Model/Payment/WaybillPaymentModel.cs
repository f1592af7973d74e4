using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 运单应付查询条件
    /// </summary>
    public class WaybillPaymentModel : BaseModel
    {
        public long? CompanyId { get; set; }
        public long? CurrencyId { get; set; }
        public long? CustomerId { get; set; }
        public string ExpenseTypeNumber { get; set; }
        public string InsideNO { get; set; }
        public List<string> ListKeywords { get; set; }
        public string Marks { get; set; }
        public long? PayCurrencyId { get; set; }
        public long? PaymentId { get; set; }
        public string PaymentStatus { get; set; }
        public long? PortId { get; set; }
        public long? STOCKID { get; set; }
        public long? SalerId { get; set; }
        public long? ServersId { get; set; }
        public string StatementIds { get; set; }
        public string Status { get; set; }
        public string WriteoffStatus { get; set; }
        public string rowType { get; set; }
        public string PaymentNo { get; set; }
        public decimal? UnverifiedAmount { get; set; }
    }
}
