using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户资金流水
    /// </summary>
    public class CapitalFlowModel
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 余额
        /// </summary>
        public decimal? Balance { get; set; }
        /// <summary>
        /// 资金类型
        /// </summary>
        public string CapitalType { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 客户Id
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 收付款记录Id
        /// </summary>
        public long? ReceiptId { get; set; }
        /// <summary>
        /// 运单Id
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
