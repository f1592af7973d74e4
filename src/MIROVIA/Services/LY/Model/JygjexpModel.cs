/*
 * Describes one order as a flat set of fields: consignee and shipper blocks that mirror each other
 * field for field, item and volume lists, channel and ship-mode codes, a COD amount, a weight and
 * a tracking number. Most values are strings, so numbers and codes must already be formatted when
 * they are assigned.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JygjexpModel
    {
        /// <summary>
        /// Item lines and volume lines are separate lists, and nothing in this class ties an entry
        /// in one list to an entry in the other or compares their counts.
        /// </summary>
        public List<ApiOrderItem> apiOrderItemList { get; set; }
        public List<ApiOrderVolume> apiOrderVolumeList { get; set; }
        public string arrivePortName { get; set; }
        public string batteryType { get; set; }
        public string channelCode { get; set; }
        public string codCurrencyCode { get; set; }
        /// <summary>
        /// codSum is a string, unlike the numeric pweight and pieces, so its format is whatever the
        /// caller writes. codCurrencyCode sits beside it as a separate string.
        /// </summary>
        public string codSum { get; set; }
        public string consigneeAddress { get; set; }
        public string consigneeCity { get; set; }
        public string consigneeCompany { get; set; }
        public string consigneeCountryCode { get; set; }
        public string consigneeDistrict { get; set; }
        public string consigneeEmail { get; set; }
        public string consigneeHouseNumber { get; set; }
        public string consigneeMobile { get; set; }
        public string consigneeName { get; set; }
        public string consigneePassport { get; set; }
        public string consigneePhone { get; set; }
        public string consigneePostcode { get; set; }
        public string consigneeProvince { get; set; }
        public string consigneeStreet { get; set; }
        public string consigneeTariff { get; set; }
        public string consigneeWarehouse { get; set; }
        public string currencyCode { get; set; }
        public int? dgMeasure { get; set; }
        public string fromAddressId { get; set; }
        public int? insured { get; set; }
        public string memo { get; set; }
        public string overseasReturnStrategy { get; set; }
        public int? pieces { get; set; }
        public int? productType { get; set; }
        /// <summary>
        /// pweight is a double rather than a decimal, so a decimal weight copied into it can lose
        /// precision beyond roughly 15 to 17 significant digits.
        /// </summary>
        public double? pweight { get; set; }
        public string referenceNo { get; set; }
        public string returnLabel { get; set; }
        public string shipMode { get; set; }
        public string shipperAddress { get; set; }
        public string shipperCity { get; set; }
        public string shipperCompany { get; set; }
        public string shipperCountryCode { get; set; }
        public string shipperDistrict { get; set; }
        public string shipperEmail { get; set; }
        public string shipperHouseNumber { get; set; }
        public string shipperMobile { get; set; }
        public string shipperName { get; set; }
        public string shipperPhone { get; set; }
        public string shipperPostcode { get; set; }
        public string shipperProvince { get; set; }
        public string shipperStreet { get; set; }
        public string trackingNo { get; set; }
    }
}
