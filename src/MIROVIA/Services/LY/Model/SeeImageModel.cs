/*
 * Holds a waybill number with a list of image strings and accompanying Content and Sign text;
 * plain data with no logic.
 */
using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 查看运单图片
    /// </summary>
    public class SeeImageModel
    {
        public string Content { get; set; }
        public List<string> Images { get; set; }
        public string Sign { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber { get; set; }
    }
}
