using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 潜在客户、服务记录的跟进状态
    /// </summary>
    public class DateStatusModel
    {
        public long? CreaterId { get; set; }
        public long? CustomerId { get; set; }
        public string DateType { get; set; }
        public long? Id { get; set; }
        public long? ServiceId { get; set; }
        public long? PotentialId { get; set; }
        public DateTime? CreateDate { get; set; }
        public string Reason { get; set; }
        public long? ReasonId { get; set; }
        public string Remark { get; set; }
        public DateTime? StatusDate { get; set; }
    }
}
