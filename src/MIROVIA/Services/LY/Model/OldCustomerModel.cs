using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class OldCustomerModel
    {
        public string Email { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
    }
}
