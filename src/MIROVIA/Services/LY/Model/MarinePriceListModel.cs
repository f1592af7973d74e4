using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class MarinePriceListModel
    {

        public long? CreaterId { get; set; }
        public long? CurrencyId { get; set; }
        public string EntityCollection { get; set; }
        public long? Id { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string Name { get; set; }
        public string Remarks { get; set; }
        public long? SchemeId { get; set; }
        public long? ShippingChannelId { get; set; }
        public long? ShippingMethodId { get; set; }
    }
}
