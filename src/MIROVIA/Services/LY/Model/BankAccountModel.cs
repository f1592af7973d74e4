using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 银行账户
    /// </summary>
    public class BankAccountModel : BaseModel
    {
        /// <summary>
        /// BankDescribe
        /// </summary>
        public string BankDescribe { get; set; }
        /// <summary>
        /// BankImage
        /// </summary>
        public string BankImage { get; set; }
        /// <summary>
        /// BankName
        /// </summary>
        public string BankName { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public string CompanyId { get; set; }
        /// <summary>
        /// CompanyIds
        /// </summary>
        public string CompanyIds { get; set; }
        /// <summary>
        /// CompanyType
        /// </summary>
        public string CompanyType { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// ID集合，逗号分隔
        /// </summary>
        public string Ids { get; set; }
        /// <summary>
        /// NCompany
        /// </summary>
        public string NCompany { get; set; }
        /// <summary>
        /// NCompanyName
        /// </summary>
        public string NCompanyName { get; set; }
    }
}
