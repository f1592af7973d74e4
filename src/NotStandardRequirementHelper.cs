using System;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 非标准需求：按部署配置开启的客户定制（ExportReceiptForm 用）
    /// </summary>
    public static class NotStandardRequirementHelper
    {
        /// <summary>
        /// 列表数据（签收单等）是否带快递单号：配置 ListDataIncludeExpressNO 为 true 时带
        /// </summary>
        public static bool isListDataIncludeExpressNO()
        {
            return string.Equals(ConfigHelper.GetConfigValue("ListDataIncludeExpressNO"), "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
