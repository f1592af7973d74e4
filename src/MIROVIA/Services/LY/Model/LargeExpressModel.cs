/*
 * Extends BaseModel with one shipping-marks number and a list of express-number entries grouped
 * under it.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 大件货
    /// </summary>
    public class LargeExpressModel : BaseModel
    {
        public List<LargeExpressEntryModel> ExpressCollection { get; set; }
        public string ShippingMarksNO { get; set; }
    }
}
