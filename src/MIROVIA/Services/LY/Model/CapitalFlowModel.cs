using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户资金流水
    /// </summary>
    public class CapitalFlowModel
    {
        public decimal? Amount { get; set; }
        public decimal? Balance { get; set; }
        public string CapitalType { get; set; }
        public string CreateDate { get; set; }
        public long? CreaterId { get; set; }
        public long? CurrencyId { get; set; }
        public long? CustomerId { get; set; }
        public long? ReceiptId { get; set; }
        public long? WayBillId { get; set; }
    }
}
