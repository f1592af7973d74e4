using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DeliveryBalanceModel
    {

        public long? Id { get; set; }
    }
}
