using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 货运标签
    /// </summary>
    public class HY_LABELModel
    {
        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// CountryCode
        /// </summary>
        public string CountryCode { get; set; }
        /// <summary>
        /// Mark
        /// </summary>
        public string Mark { get; set; }
        /// <summary>
        /// Qty
        /// </summary>
        public int? Qty { get; set; }
        /// <summary>
        /// ShipToAddress
        /// </summary>
        public string ShipToAddress { get; set; }
        /// <summary>
        /// ShortNumber
        /// </summary>
        public string ShortNumber { get; set; }
        /// <summary>
        /// 入仓日期
        /// </summary>
        public DateTime? StorageDate { get; set; }
        /// <summary>
        /// WayBillNumber
        /// </summary>
        public string WayBillNumber { get; set; }
    }
}
