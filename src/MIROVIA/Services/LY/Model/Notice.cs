namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 公告
    /// </summary>
    public class Notice
    {
        public long? Id { get; set; }
        public string CnTitle { get; set; }
        public string CnContent { get; set; }
        public string EnTitle { get; set; }
        public string EnContent { get; set; }
        public string CreateDate { get; set; }
        public string CompanyId { get; set; }
        public string ForbidStatus { get; set; }
    }
}
