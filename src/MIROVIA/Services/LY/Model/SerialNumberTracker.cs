using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 月度流水号计数器（DO/IO号）
    /// </summary>
    public class SerialNumberTracker
    {
        /// <summary>
        /// 年月
        /// </summary>
        public string YearMonth { get; set; }

        /// <summary>
        /// 当月最后流水号
        /// </summary>
        public long? LastNumber { get; set; }

        /// <summary>
        /// 最后更新时间
        /// </summary>
        public DateTime? LastUpdateTime { get; set; }
    }
}
