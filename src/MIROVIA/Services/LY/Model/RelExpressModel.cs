/*
 * Links a ShippingMarksNO to a collection of ExpressModel items; the collection is null until
 * assigned.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 唛头关联快递
    /// </summary>
    public class RelExpressModel
    {
        public List<ExpressModel> ExpressCollection { get; set; }
        public string ShippingMarksNO { get; set; }
    }
}
