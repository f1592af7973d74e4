/*
 * Carries one photo record for a parcel, keyed by express number and group ID, with an image URI
 * and remarks.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递照片
    /// </summary>
    public class ExpressPhotoModel
    {
        public string ExpressNO { get; set; }
        public long? GroupId { get; set; }
        public string ImageUri { get; set; }
        public string Remarks { get; set; }
    }
}
