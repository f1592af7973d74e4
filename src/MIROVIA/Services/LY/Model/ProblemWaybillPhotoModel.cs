/*
 * Describes one photo of a problem waybill through its waybill id, image URI, annex type number
 * and type, all of them optional.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 问题件照片
    /// </summary>
    public class ProblemWaybillPhotoModel
    {
        public long? ProblemWaybillId { get; set; }
        public string ImageUri { get; set; }
        public string AnnexTypeNumber { get; set; }
        public string Type { get; set; }
    }
}
