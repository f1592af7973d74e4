using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量禁用/启用
    /// </summary>
    public class ForbiddenModel
    {
        /// <summary>
        /// 单据ID集合
        /// </summary>
        public List<string> IdCollection { get; set; }
        /// <summary>
        /// 禁用状态：1禁用 0启用
        /// </summary>
        public int? Status { get; set; }
    }
}
