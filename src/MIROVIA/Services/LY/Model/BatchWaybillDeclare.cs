/*
 * Carries a batch declaration that inherits BaseModel, listing waybills both by ID and by number,
 * with one shelf number.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量运单申报
    /// </summary>
    public class BatchWaybillDeclare : BaseModel
    {
        public string ShelfNO { get; set; }
        public List<long> lstWayBillId { get; set; }
        public List<string> lstWayBillNumber { get; set; }
    }
}
