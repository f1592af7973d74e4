using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 服务链接查询条件
    /// </summary>
    public class ServiceLinkQueryCondition
    {
        /// <summary>
        /// 业务类型
        /// </summary>
        public List<string> BizTypes { get; set; }
    }
}
