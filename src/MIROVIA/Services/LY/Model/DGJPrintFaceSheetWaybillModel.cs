using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 大管家面单运单
    /// </summary>
    public class DGJPrintFaceSheetWaybillModel : PRINELORPrintFaceSheetWaybillModel
    {
        /// <summary>
        /// WayBillNumbers
        /// </summary>
        public List<string> WayBillNumbers { get; set; }
        /// <summary>
        /// ExpressNO
        /// </summary>
        public List<string> ExpressNO { get; set; }
    }
}
