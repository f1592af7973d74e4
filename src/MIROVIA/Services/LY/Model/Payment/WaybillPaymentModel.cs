using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 运单应付查询条件
    /// </summary>
    public class WaybillPaymentModel : BaseModel
    {
        /// <summary>
        /// 公司Id
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 客户Id
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 费用类型编码
        /// </summary>
        public string ExpenseTypeNumber { get; set; }
        /// <summary>
        /// 柜号
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// 关键字列表
        /// </summary>
        public List<string> ListKeywords { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 付款币别
        /// </summary>
        public long? PayCurrencyId { get; set; }
        /// <summary>
        /// 应付Id
        /// </summary>
        public long? PaymentId { get; set; }
        /// <summary>
        /// 付款状态
        /// </summary>
        public string PaymentStatus { get; set; }
        /// <summary>
        /// 港口
        /// </summary>
        public long? PortId { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public long? STOCKID { get; set; }
        /// <summary>
        /// 销售员
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 服务商
        /// </summary>
        public long? ServersId { get; set; }
        /// <summary>
        /// 对账单Id（逗号分隔）
        /// </summary>
        public string StatementIds { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 核销状态
        /// </summary>
        public string WriteoffStatus { get; set; }
        /// <summary>
        /// 行类型
        /// </summary>
        public string rowType { get; set; }
        /// <summary>
        /// 应付单号
        /// </summary>
        public string PaymentNo { get; set; }
        /// <summary>
        /// 未核销金额
        /// </summary>
        public decimal? UnverifiedAmount { get; set; }
    }
}
