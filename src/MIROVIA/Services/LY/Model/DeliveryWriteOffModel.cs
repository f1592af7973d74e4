using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DeliveryWriteOffModel
    {

        public decimal? BalanceAmount { get; set; }
        public long? CurrencyId { get; set; }
    }
}
