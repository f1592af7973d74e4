/*
 * Holds a sea-freight price list header tied to a scheme, a shipping method and a channel, with a
 * currency, a status, audit fields and its rows in EntityCollection.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 海运价目表
    /// </summary>
    public class MarinePriceListModel
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public long? SchemeId { get; set; }
        public long? ShippingMethodId { get; set; }
        public string ShippingMethodName { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// CurrencyId is a string while the other Id properties are long?, so it cannot be compared
        /// with them without a conversion.
        /// </summary>
        public string CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string Sysmbol { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public long? CreaterId { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public List<MarinePriceListEntryModel> EntityCollection { get; set; }
    }
}
