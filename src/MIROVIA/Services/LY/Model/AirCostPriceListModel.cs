using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class AirCostPriceListModel
    {

        public long? ChannelId { get; set; }
        public string ChannelName { get; set; }
        public long? CreaterId { get; set; }
        public string EntityCollection { get; set; }
        public long? Id { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
    }
}
