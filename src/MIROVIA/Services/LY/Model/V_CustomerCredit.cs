using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户授信额度（视图）
    /// </summary>
    public class V_CustomerCredit : BaseModel
    {
        /// <summary>
        /// 客户Id
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 剩余额度
        /// </summary>
        public decimal? RemainderAmount { get; set; }
        /// <summary>
        /// 运单
        /// </summary>
        public List<V_CustomerCreditWayBillModel> WayBillCollection { get; set; }
    }
}
