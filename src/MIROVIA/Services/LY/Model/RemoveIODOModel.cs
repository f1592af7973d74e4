using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 清除柜子运单的IV/DO号
    /// </summary>
    public class RemoveIODOModel
    {
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }

        /// <summary>
        /// 运单ID集合
        /// </summary>
        public List<long?> WaybillIds { get; set; }
    }
}
