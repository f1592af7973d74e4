/*
 * Carries the fields for splitting a parcel: express number, group ID, image URI and remarks, plus
 * a PrimaryId that ExpressPhotoModel lacks.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递拆分
    /// </summary>
    public class ExpressSplitModel
    {
        public string ExpressNO { get; set; }
        public long? GroupId { get; set; }
        public string ImageUri { get; set; }
        public long? PrimaryId { get; set; }
        public string Remarks { get; set; }
    }
}
