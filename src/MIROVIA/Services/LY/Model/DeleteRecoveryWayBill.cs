/*
 * Follows the deleted-express model for waybills on top of BaseModel. WaybillId, WaybilNumber and
 * Marks each have a list form, and nothing ties the three lists to one another by index or length.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 已删除运单（回收站）
    /// </summary>
    public class DeleteRecoveryWayBill : BaseModel
    {
        public long? Id { get; set; }
        public long? WaybillId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string WaybilNumber { get; set; }
        public string Marks { get; set; }
        public List<string> WaybillNumberList { get; set; }
        public List<string> WaybillMarksList { get; set; }
        public List<long> WaybillIdList { get; set; }
        public long? DeleteUserId { get; set; }
        public string DeleteUser { get; set; }
        public string DeleteDate { get; set; }
        public string BackUpData { get; set; }
        public int? RetentionDay { get; set; }
        /// <summary>
        /// Independent of DeleteDate and RetentionDay; nothing here computes it.
        /// </summary>
        public long? RemainTime { get; set; }
    }
}
