/*
 * Describes a peer company: its name, logo, ship-to address and phone, remarks and a show flag.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 同行信息
    /// </summary>
    public class PeersInfoModel : BaseModel
    {
        public string CompanyLogo { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// CustomerId is a string, unlike the nullable numeric Id.
        /// </summary>
        public string CustomerId { get; set; }
        public long? Id { get; set; }
        /// <summary>
        /// IsShow is text, not a bool.
        /// </summary>
        public string IsShow { get; set; }
        public string Remarks { get; set; }
        public string ShipToAddr { get; set; }
        public string ShipToTel { get; set; }
    }
}
