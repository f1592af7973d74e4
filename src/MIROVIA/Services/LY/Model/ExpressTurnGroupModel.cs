/*
 * Carries a request to move a parcel between groups, identified by ExpressId and ExpressNO, with
 * GroupId and NGroupId as the two group IDs and IsDelay as a string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递转组
    /// </summary>
    public class ExpressTurnGroupModel
    {
        public long? ExpressId { get; set; }
        public string ExpressNO { get; set; }
        public long? GroupId { get; set; }
        public string IsDelay { get; set; }
        public long? NGroupId { get; set; }
    }
}
