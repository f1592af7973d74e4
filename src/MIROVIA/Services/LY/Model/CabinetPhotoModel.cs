using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子照片
    /// </summary>
    public class CabinetPhotoModel : BaseModel
    {
        /// <summary>
        /// AnnexTypeNumber
        /// </summary>
        public string AnnexTypeNumber { get; set; }
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }
        /// <summary>
        /// ImageList
        /// </summary>
        public List<string> ImageList { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string ImageUri { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// Imageuri
        /// </summary>
        public string Imageuri { get; set; }
    }
}
