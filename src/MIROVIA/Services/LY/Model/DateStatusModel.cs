using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 潜在客户、服务记录的跟进状态
    /// </summary>
    public class DateStatusModel
    {
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 状态类型
        /// </summary>
        public string DateType { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 服务记录ID
        /// </summary>
        public long? ServiceId { get; set; }
        /// <summary>
        /// 潜在客户ID
        /// </summary>
        public long? PotentialId { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string Reason { get; set; }
        /// <summary>
        /// 原因ID
        /// </summary>
        public long? ReasonId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 状态日期
        /// </summary>
        public DateTime? StatusDate { get; set; }
    }
}
