using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 登录用户信息
    /// </summary>
    public class UserSession
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public long? UserId { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 登录公司
        /// </summary>
        public string LoginCompany { get; set; }
        /// <summary>
        /// 登录公司ID
        /// </summary>
        public long? Company { get; set; }
        /// <summary>
        /// 可查看的全部公司ID，逗号分隔
        /// </summary>
        public string AllCompany { get; set; }
        /// <summary>
        /// 可查看的全部国家（港口）ID，逗号分隔
        /// </summary>
        public string AllCountry { get; set; }
        /// <summary>
        /// 可操作的仓库ID，逗号分隔
        /// </summary>
        public string Stock { get; set; }
        /// <summary>
        /// 岗位名称
        /// </summary>
        public string PostName { get; set; }
        /// <summary>
        /// 登录类型
        /// </summary>
        public string LoginType { get; set; }
        /// <summary>
        /// 登录时间
        /// </summary>
        public DateTime? LoginDate { get; set; }
        /// <summary>
        /// 语言编码，如 en
        /// </summary>
        public string LanguageNumber { get; set; }
    }
}
