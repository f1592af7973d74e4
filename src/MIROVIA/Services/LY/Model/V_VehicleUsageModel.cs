using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class V_VehicleUsageModel
    {

        public DateTime? BegEndDate { get; set; }
        public long? Id { get; set; }
        public string Keywords { get; set; }
        public string VehiclePhotoCollection { get; set; }
    }
}
