using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单导出条件
    /// </summary>
    public class ExportWaybill
    {
        /// <summary>
        /// 导出模板类型
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public List<string> WaybillIds { get; set; }
    }
}
