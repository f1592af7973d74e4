using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子（新）
    /// </summary>
    public class NewContainerModel : ContainerModel
    {
        /// <summary>
        /// ClearanceCompany
        /// </summary>
        public string ClearanceCompany { get; set; }
        /// <summary>
        /// LadingNo
        /// </summary>
        public string LadingNo { get; set; }
        /// <summary>
        /// PicUrl
        /// </summary>
        public string PicUrl { get; set; }
        /// <summary>
        /// Plant
        /// </summary>
        public string Plant { get; set; }
        /// <summary>
        /// Shipments
        /// </summary>
        public string Shipments { get; set; }
        /// <summary>
        /// Trailer
        /// </summary>
        public string Trailer { get; set; }
    }
}
