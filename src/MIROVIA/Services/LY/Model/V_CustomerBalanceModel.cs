using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class V_CustomerBalanceModel
    {
        public decimal? BalanceAmount { get; set; }
        public string Company { get; set; }
        public long? CurrencyId { get; set; }
        public string Id { get; set; }
        public long? SaleerId { get; set; }
        public string kws { get; set; }
    }
}
