namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 公告
    /// </summary>
    public class Notice
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 中文标题
        /// </summary>
        public string CnTitle { get; set; }
        /// <summary>
        /// 中文内容
        /// </summary>
        public string CnContent { get; set; }
        /// <summary>
        /// 英文标题
        /// </summary>
        public string EnTitle { get; set; }
        /// <summary>
        /// 英文内容
        /// </summary>
        public string EnContent { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public string CompanyId { get; set; }
        /// <summary>
        /// 禁用状态
        /// </summary>
        public string ForbidStatus { get; set; }
    }
}
