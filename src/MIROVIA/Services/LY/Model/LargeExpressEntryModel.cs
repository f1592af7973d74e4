/*
 * Holds a single express number for one entry of a LargeExpressModel.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 大件货录入
    /// </summary>
    public class LargeExpressEntryModel
    {
        public string ExpressNO { get; set; }
    }
}
