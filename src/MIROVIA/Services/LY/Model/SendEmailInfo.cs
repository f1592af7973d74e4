namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 发送邮件信息
    /// </summary>
    public class SendEmailInfo
    {
        /// <summary>
        /// 接收邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 主题
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 公司简称
        /// </summary>
        public string ComapnyName { get; set; }
    }
}
