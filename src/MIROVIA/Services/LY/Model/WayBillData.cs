/*
 * Flat record of one waybill: channel, consignee name, address, country, ISO code, phone and ZIP,
 * declared value, GPCS and PCS counts, GoodsChn and GoodsEng, SNo, waybill and order numbers,
 * weight, an attr value and vols.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class WayBillData
    {
        public string Channel { get; set; }
        public string Consignee { get; set; }
        public string ConsigneeAdd1 { get; set; }
        public string ConsigneeCountry { get; set; }
        public string ConsigneeISOCode { get; set; }
        public string ConsigneeTel { get; set; }
        public string ConsigneeZIP { get; set; }
        public decimal? DeclValue { get; set; }
        public int? GPCS { get; set; }
        public string GoodsChn { get; set; }
        public string GoodsEng { get; set; }
        public int? PCS { get; set; }
        public string SNo { get; set; }
        public string WayBillNo { get; set; }
        public decimal? Weight { get; set; }
        public int? attr { get; set; }
        public string orderno { get; set; }
        /// <summary>
        /// vols is a single string; whatever structure it carries is not modelled here and must be
        /// parsed by its reader.
        /// </summary>
        public string vols { get; set; }
    }
}
