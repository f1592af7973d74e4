using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class AirPriceListModel
    {

        public string CalRadio { get; set; }
        public string ChargingMode { get; set; }
        public long? CreaterId { get; set; }
        public long? CurrencyId { get; set; }
        public string EntityCollection { get; set; }
        public decimal? FreeWeight { get; set; }
        public long? Id { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string Name { get; set; }
        public string Remarks { get; set; }
        public long? SchemeId { get; set; }
        public long? ShippingChannelId { get; set; }
    }
}
