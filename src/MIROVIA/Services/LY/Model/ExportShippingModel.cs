using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 出货单导出模型
    /// </summary>
    public class ExportShippingModel
    {
        /// <summary>
        /// AviationMation
        /// </summary>
        public string AviationMation { get; set; }

        /// <summary>
        /// SendWayBillCollection
        /// </summary>
        public List<SendWaybillModel> SendWayBillCollection { get; set; }
    }
}
