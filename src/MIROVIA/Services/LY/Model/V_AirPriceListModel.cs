/*
 * Holds one row of a price view: scheme, shipping method and channel IDs with their names, billing
 * method, currency, customer and saler IDs, status and timestamps. It extends BaseModel and adds
 * no logic. CalRadio is text here as well.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 空运价目表视图
    /// </summary>
    public class V_AirPriceListModel : BaseModel
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public long? SchemeId { get; set; }
        public long? ShippingMethodId { get; set; }
        public string ShippingMethodName { get; set; }
        public long? ShippingChannelId { get; set; }
        public string shippingChannelName { get; set; }
        /// <summary>
        /// BillingMethod is a nullable int here, whereas TryFreightResultModel holds BillingMethod
        /// as a string.
        /// </summary>
        public int? BillingMethod { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string Sysmbol { get; set; }
        public string CalRadio { get; set; }
        public string ChargingMode { get; set; }
        public decimal? FreeWeight { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public long? CustomerId { get; set; }
        public long? SalerId { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ModifyDate { get; set; }
    }
}
