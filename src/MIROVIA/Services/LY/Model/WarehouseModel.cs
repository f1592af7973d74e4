using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class WarehouseModel
    {

        public long? CompanyId { get; set; }
        public long? CustomerId { get; set; }
        public int? ForbidStatus { get; set; }
        public string FormNO { get; set; }
        public long? Id { get; set; }
        public string Keywords { get; set; }
        public string NCompany { get; set; }
        public string Name { get; set; }
        public long? StaffId { get; set; }
    }
}
