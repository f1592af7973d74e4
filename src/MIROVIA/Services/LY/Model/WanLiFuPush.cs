/*
 * Describes one push record: payment fields, a COD charge with its currency, a declared-value
 * currency, a hub code, a list of oisInvoices entries, a piece count, the re-prefixed name,
 * company, address, city, district, state, country, zip and phone fields, a reference number,
 * remark and weight.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class WanLiFuPush
    {
        public string ccPayment { get; set; }
        public string cctaxPayment { get; set; }
        /// <summary>
        /// codCharge and pcs are int?, so they hold whole values only, while weig is a decimal?.
        /// </summary>
        public int? codCharge { get; set; }
        public string codChargeCur { get; set; }
        public string decValueCur { get; set; }
        public string hubInCode { get; set; }
        public List<oisInvoices> oisInvoices { get; set; }
        public int? pcs { get; set; }
        public string reAddr { get; set; }
        public string reCity { get; set; }
        public string reCompany { get; set; }
        public string reCountryCode { get; set; }
        public string reDistrict { get; set; }
        public string reName { get; set; }
        public string reState { get; set; }
        public string reTel { get; set; }
        public string reZip { get; set; }
        public string referenceno { get; set; }
        public string remark { get; set; }
        public decimal? weig { get; set; }
    }
}
