using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 邮编与城市
    /// </summary>
    public class PostCodeModel
    {
        /// <summary>
        /// 邮编
        /// </summary>
        public string PostCode { get; set; }
        /// <summary>
        /// 城市名
        /// </summary>
        public string CityName { get; set; }
        /// <summary>
        /// 城市泰文名
        /// </summary>
        public string CityThName { get; set; }
        /// <summary>
        /// 城市英文名
        /// </summary>
        public string CityEnName { get; set; }
        /// <summary>
        /// 分区
        /// </summary>
        public string Region { get; set; }
    }
}
