using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 收款记录
    /// </summary>
    public class ReceiptModel : BaseModel
    {
        /// <summary>
        /// AccountId
        /// </summary>
        public long? AccountId { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 对冲的收款记录Id
        /// </summary>
        public long? OffsetId { get; set; }
        /// <summary>
        /// AmountRange
        /// </summary>
        public string AmountRange { get; set; }
        /// <summary>
        /// AuditStatus
        /// </summary>
        public string AuditStatus { get; set; }
        /// <summary>
        /// CancelStatus
        /// </summary>
        public string CancelStatus { get; set; }
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// ID集合，逗号分隔
        /// </summary>
        public string Ids { get; set; }
        /// <summary>
        /// InsideNo
        /// </summary>
        public string InsideNo { get; set; }
        /// <summary>
        /// IsRecharge
        /// </summary>
        public string IsRecharge { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// PaidDate
        /// </summary>
        public string PaidDate { get; set; }
        /// <summary>
        /// PayType
        /// </summary>
        public string PayType { get; set; }
        /// <summary>
        /// platform
        /// </summary>
        public string platform { get; set; }
        /// <summary>
        /// ReceivableWaterList
        /// </summary>
        public List<ReceivableWaterListModel> ReceivableWaterList { get; set; }
        /// <summary>
        /// RechargeAmount
        /// </summary>
        public decimal? RechargeAmount { get; set; }
        /// <summary>
        /// RechargeCurrencyId
        /// </summary>
        public long? RechargeCurrencyId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// SerialNumber
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// StatementId
        /// </summary>
        public long? StatementId { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// WaterList
        /// </summary>
        public List<WaterListModel> WaterList { get; set; }
        /// <summary>
        /// WaybillNumber
        /// </summary>
        public string WaybillNumber { get; set; }
        /// <summary>
        /// ExchangeRate
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// FileName
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Number
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 浅复制一条收款记录
        /// </summary>
        public ReceiptModel Copy()
        {
            return (ReceiptModel)MemberwiseClone();
        }
    }
}
