using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 客户推送参数
    /// </summary>
    public class WstCustomerPushModel
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public List<long> CustomerIds { get; set; }
    }
}
