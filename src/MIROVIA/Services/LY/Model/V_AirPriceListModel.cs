using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class V_AirPriceListModel
    {

        public long? CustomerId { get; set; }
        public long? Id { get; set; }
        public string Keywords { get; set; }
        public long? SalerId { get; set; }
    }
}
