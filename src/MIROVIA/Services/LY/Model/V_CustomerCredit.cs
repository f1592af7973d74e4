using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户授信额度（视图）
    /// </summary>
    public class V_CustomerCredit : BaseModel
    {
        public long? CustomerId { get; set; }
        public long? Id { get; set; }
        public decimal? RemainderAmount { get; set; }
        public List<V_CustomerCreditWayBillModel> WayBillCollection { get; set; }
    }
}
