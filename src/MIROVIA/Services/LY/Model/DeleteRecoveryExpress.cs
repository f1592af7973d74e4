/*
 * Extends BaseModel for a deleted express record. Single values such as ExpressId sit beside list
 * forms such as ExpressIdList, and nothing keeps the two in step.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 已删除快递（回收站）
    /// </summary>
    public class DeleteRecoveryExpress : BaseModel
    {
        public long? Id { get; set; }
        public long? ExpressId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string ExpressNo { get; set; }
        public List<string> ExpressNoList { get; set; }
        public List<long> ExpressIdList { get; set; }
        public long? DeleteUserId { get; set; }
        public string DeleteUser { get; set; }
        public string DeleteDate { get; set; }
        public string BackUpData { get; set; }
        public int? RetentionDay { get; set; }
        /// <summary>
        /// Settable on its own; nothing here derives it from DeleteDate or RetentionDay.
        /// </summary>
        public long? RemainTime { get; set; }
    }
}
