using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 付款记录
    /// </summary>
    public class PaymentReceiptModel : BaseModel
    {
        /// <summary>
        /// 账户Id
        /// </summary>
        public long? AccountId { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }
        /// <summary>
        /// 作废状态
        /// </summary>
        public string CancelStatus { get; set; }
        /// <summary>
        /// 公司Id
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 对冲的付款记录Id
        /// </summary>
        public long? OffsetId { get; set; }
        /// <summary>
        /// 付款方式
        /// </summary>
        public string PayType { get; set; }
        /// <summary>
        /// 付款核销明细
        /// </summary>
        public List<PaymentWaterListModel> PaymentWaterList { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public decimal? RechargeAmount { get; set; }
        /// <summary>
        /// 充值币别
        /// </summary>
        public long? RechargeCurrencyId { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// 服务商
        /// </summary>
        public long? ServersId { get; set; }
        /// <summary>
        /// 对账单Id
        /// </summary>
        public long? StatementId { get; set; }
        /// <summary>
        /// 核销明细
        /// </summary>
        public List<P_WaterListModel> WaterList { get; set; }
        /// <summary>
        /// 平台
        /// </summary>
        public string platform { get; set; }
    }
}
