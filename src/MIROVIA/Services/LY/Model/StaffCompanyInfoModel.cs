using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class StaffCompanyInfoModel
    {
        public string DomainName { get; set; }
        public string NCompany { get; set; }
        public string PostName { get; set; }
        public string SalerName { get; set; }
        public string Website { get; set; }
    }
}
