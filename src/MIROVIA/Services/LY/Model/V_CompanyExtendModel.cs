using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 公司扩展信息（单号前缀、Logo）
    /// </summary>
    public class V_CompanyExtendModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// 派送单号前缀
        /// </summary>
        public string DOPrefix { get; set; }
        /// <summary>
        /// 发票号前缀
        /// </summary>
        public string IVPrefix { get; set; }
        /// <summary>
        /// Logo 地址
        /// </summary>
        public string Logo { get; set; }
        /// <summary>
        /// Logo 图片内容
        /// </summary>
        public byte[] LogoByte { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// COMPANYWEBSITE
        /// </summary>
        public string COMPANYWEBSITE { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// CompanyShortName
        /// </summary>
        public string CompanyShortName { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Phone
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// RegistNo
        /// </summary>
        public string RegistNo { get; set; }

        /// <summary>
        /// SSTNo
        /// </summary>
        public string SSTNo { get; set; }
    }
}
