using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 返佣运单
    /// </summary>
    public class ReturnCommissionWaybillModel : BaseModel
    {
        /// <summary>
        /// 返佣状态
        /// </summary>
        public string ReturnCommissionStatus { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 返佣单价
        /// </summary>
        public decimal? RebatePrice { get; set; }
        /// <summary>
        /// 返佣金额
        /// </summary>
        public decimal? ReturnCommissionAmount { get; set; }
        /// <summary>
        /// 币别符号
        /// </summary>
        public string SysMBOL { get; set; }
    }
}
