using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 轨迹
    /// </summary>
    public class SupportTrackModel : BaseModel
    {
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// EnRemarks
        /// </summary>
        public string EnRemarks { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// ids
        /// </summary>
        public string ids { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// ISODate
        /// </summary>
        public string ISODate { get; set; }
        /// <summary>
        /// Location
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// Stage
        /// </summary>
        public string Stage { get; set; }
        /// <summary>
        /// TrackEnName
        /// </summary>
        public string TrackEnName { get; set; }
        /// <summary>
        /// TrackId
        /// </summary>
        public long? TrackId { get; set; }
        /// <summary>
        /// TrackName
        /// </summary>
        public string TrackName { get; set; }
        /// <summary>
        /// UTCDate
        /// </summary>
        public string UTCDate { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
