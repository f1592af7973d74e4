using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 请款单柜子费用
    /// </summary>
    public class PContainerFee
    {
        /// <summary>
        /// Amount
        /// </summary>
        public string Amount { get; set; }
        /// <summary>
        /// CMHC
        /// </summary>
        public string CMHC { get; set; }
        /// <summary>
        /// CabinetTypeName
        /// </summary>
        public string CabinetTypeName { get; set; }
        /// <summary>
        /// CurrencyName
        /// </summary>
        public string CurrencyName { get; set; }
        /// <summary>
        /// DisVolume
        /// </summary>
        public decimal? DisVolume { get; set; }
        /// <summary>
        /// EndPortName
        /// </summary>
        public string EndPortName { get; set; }
        /// <summary>
        /// EstimatedArrivalDate
        /// </summary>
        public string EstimatedArrivalDate { get; set; }
        /// <summary>
        /// FeeAmount
        /// </summary>
        public string FeeAmount { get; set; }
        /// <summary>
        /// FeeTypeName
        /// </summary>
        public string FeeTypeName { get; set; }
        /// <summary>
        /// FromPortName
        /// </summary>
        public string FromPortName { get; set; }
        /// <summary>
        /// LadingNo
        /// </summary>
        public string LadingNo { get; set; }
        /// <summary>
        /// Proportion
        /// </summary>
        public string Proportion { get; set; }
        /// <summary>
        /// Remarks
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// StartDate
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// TotalVolume
        /// </summary>
        public decimal? TotalVolume { get; set; }
        /// <summary>
        /// WayBillNumber
        /// </summary>
        public string WayBillNumber { get; set; }
    }
}
