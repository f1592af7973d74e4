/*
 * Pairs a target database name with long waybill IDs, not BatchWaybillModel's strings.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量运单推送到目标库
    /// </summary>
    public class BatchWaybillModelDatabase
    {
        public string TargetDatabase { get; set; }
        public List<long> WaybillIds { get; set; }
    }
}
