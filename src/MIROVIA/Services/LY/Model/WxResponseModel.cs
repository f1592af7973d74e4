using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 微信接口返回
    /// </summary>
    public class WxResponseModel
    {
        /// <summary>
        /// Content
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// DomainName
        /// </summary>
        public string DomainName { get; set; }
        /// <summary>
        /// ImageList
        /// </summary>
        public List<string> ImageList { get; set; }
    }
}
