using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class StaffModel : BaseModel
    {
        public string CompanyName { get; set; }
        public string DriverImages { get; set; }
        public long? Id { get; set; }
        public long? ModifierId { get; set; }
        public string NCompany { get; set; }
        public string Name { get; set; }
        public string Post { get; set; }
        public string PostNumber { get; set; }
        public string Pwd { get; set; }
        public string WeiXinNo { get; set; }
    }
}
