using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// DPE 请求（下单、取面单）
    /// </summary>
    public class DPEPush
    {
        /// <summary>
        /// 登录取得的token
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string UserNo { get; set; }
        /// <summary>
        /// 面单是否带Logo
        /// </summary>
        public bool Logo { get; set; }
        /// <summary>
        /// 运单
        /// </summary>
        public List<WayBillData> WayBillData { get; set; }
    }
}
