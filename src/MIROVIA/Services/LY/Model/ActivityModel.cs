using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 活动、服务链接
    /// </summary>
    public class ActivityModel
    {
        public long? Id { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Content { get; set; }
        public string PicUrl { get; set; }
        public string PicThumb { get; set; }
        public string BizType { get; set; }
        public string Remarks { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public long? CreaterId { get; set; }
        public DateTime? CreateDate { get; set; }
        public string OriginalLink { get; set; }
        public string CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string ShortName { get; set; }
    }
}
