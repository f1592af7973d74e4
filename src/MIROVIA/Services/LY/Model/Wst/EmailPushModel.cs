using System;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// 东马邮件推送队列（T_SAL_EMAIL_PUSH）
    /// </summary>
    public class EmailPushModel
    {
        public long Id { get; set; }
        /// <summary>
        /// 邮件内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateData { get; set; }
        /// <summary>
        /// 邮件主题
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// 推送次数
        /// </summary>
        public int? PushCount { get; set; }
        /// <summary>
        /// 成功次数
        /// </summary>
        public int? SuccessCount { get; set; }
        /// <summary>
        /// 接收邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
    }
}
