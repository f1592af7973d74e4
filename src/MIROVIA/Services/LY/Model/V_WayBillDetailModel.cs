using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单明细：体积、快递、集装箱
    /// </summary>
    public class V_WayBillDetailModel
    {
        /// <summary>
        /// 体积明细
        /// </summary>
        public List<WayBillVolumeModel> VolumeCollection { get; set; }
        /// <summary>
        /// 快递明细
        /// </summary>
        public List<WayBillExpressModel> ExpressCollection { get; set; }
        /// <summary>
        /// 集装箱明细
        /// </summary>
        public List<WayBillContainerModel> ContainerCollection { get; set; }
    }
}
