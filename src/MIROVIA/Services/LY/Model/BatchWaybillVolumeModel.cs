using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量运单体积
    /// </summary>
    public class BatchWaybillVolumeModel
    {
        /// <summary>
        /// IdList
        /// </summary>
        public List<long> IdList { get; set; }
    }
}
