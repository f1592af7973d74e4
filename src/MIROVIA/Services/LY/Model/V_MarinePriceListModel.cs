/*
 * Flat data row for a marine price list, naming its shipping method, channel and currency
 * alongside their ids.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 海运价目表视图
    /// </summary>
    public class V_MarinePriceListModel : BaseModel
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public long? ShippingMethodId { get; set; }
        public string ShippingMethodName { get; set; }
        public string ShippingChannelName { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        /// <summary>
        /// Sysmbol keeps that spelling; renaming it changes the public member other code refers to.
        /// </summary>
        public string Sysmbol { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ModifyDate { get; set; }
    }
}
