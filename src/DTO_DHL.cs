/*
 * Data-only classes describing a shipment-manifest request for DHL, with no behaviour of their
 * own. A ManifestRequest pairs a Header with a Body; the Body holds the pickup and shipper
 * addresses plus a list of ShipmentItem, and each item nests its own addresses, value-added
 * service codes and a list of ShipmentContent lines. Callers fill every value; nothing here
 * validates or converts it.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.DAL
{
    #region DHL订单号预报

    /// <summary>
    /// Root object: everything else in this file hangs off its two properties, except ShipmentPiece
    /// and AnnouncedWeight.
    /// </summary>
    class ManifestRequest
    {
        public Header hdr { get; set; }
        public Body bd { get; set; }
    }

    class Header
    {
        public string messageType { get; set; }
        /// <summary>
        /// Kept as a string, so no date format is enforced here; callers must produce the text
        /// expected.
        /// </summary>
        public string messageDateTime { get; set; }
        public string accessToken { get; set; }
        public string messageVersion { get; set; }
        public string messageSource { get; set; }
    }

    class Body
    {
        public string pickupAccountId { get; set; }
        public string soldToAccountId { get; set; }
        public string pickupDateTime { get; set; }
        public Address_DHL pickupAddress { get; set; }
        public Address_DHL shipperAddress { get; set; }
        public List<ShipmentItem> shipmentItems { get; set; }
        /// <summary>
        /// Typed as object, so any value can be assigned; its shape is not fixed by these classes.
        /// </summary>
        public object label { get; set; }
    }


    class ShipmentItem
    {
        public Address_DHL consigneeAddress { get; set; }
        public Address_DHL returnAddress { get; set; }
        public string shipmentID { get; set; }
        public string deliveryConfirmationNo { get; set; }
        public string packageDesc { get; set; }
        /// <summary>
        /// An int, so only whole numbers of the unit named in totalWeightUOM can be held, unlike
        /// the decimal dimensions below.
        /// </summary>
        public int totalWeight { get; set; }
        public string totalWeightUOM { get; set; }
        public string dimensionUOM { get; set; }
        public decimal height { get; set; }
        public decimal length { get; set; }
        public decimal width { get; set; }
        public string customerReference1 { get; set; }
        public string customerReference2 { get; set; }
        public string productCode { get; set; }
        public string incoterm { get; set; }
        public string contentIndicator { get; set; }
        /// <summary>
        /// Nullable, so null can mean not supplied, whereas the non-nullable freightCharge and
        /// totalValue default to 0 when left unset.
        /// </summary>
        public decimal? codValue { get; set; }
        public decimal? insuranceValue { get; set; }
        public decimal freightCharge { get; set; }
        public decimal totalValue { get; set; }
        public string currency { get; set; }
        public string remarks { get; set; }
        public ValueAddedServices valueAddedServices { get; set; }
        public string billingReference2 { get; set; }
        public string billingReference1 { get; set; }
        /// <summary>
        /// A string, not a bool, so the accepted values are up to the caller.
        /// </summary>
        public string isRoutingInfoRequired { get; set; }
        public List<ShipmentContent> shipmentContents { get; set; }
    }

    class ValueAddedServices
    {
        /// <summary>
        /// Wrapper around the list; like every List property here, it stays null until assigned.
        /// </summary>
        public List<ValueAddedService> valueAddedService { get; set; }
    }

    class ValueAddedService
    {
        public string vasCode { get; set; }
    }

    /// <summary>
    /// Per-piece data with its own announced weight; no other class in this file references it.
    /// </summary>
    class ShipmentPiece
    {
        public int pieceID { get; set; }
        public AnnouncedWeight announcedWeight { get; set; }
        public decimal? codAmount { get; set; }
        public decimal? insuranceAmount { get; set; }
        public string billingReference1 { get; set; }
        public string billingReference2 { get; set; }
        public string pieceDescription { get; set; }

    }

    class AnnouncedWeight
    {
        public decimal weight { get; set; }
        public string unit { get; set; }
    }

    class ShipmentContent
    {
        public string skuNumber { get; set; }
        public string description { get; set; }
        public string descriptionImport { get; set; }

        public string descriptionExport { get; set; }
        public decimal itemValue { get; set; }
        /// <summary>
        /// Quantity is whole units; grossWeight and netWeight are decimals measured in weightUOM.
        /// </summary>
        public int itemQuantity { get; set; }
        public decimal grossWeight { get; set; }
        public decimal netWeight { get; set; }
        public string weightUOM { get; set; }
        public string contentIndicator { get; set; }
        public string countryOfOrigin { get; set; }


        public string hsCode { get; set; }


    }
    #endregion
}
