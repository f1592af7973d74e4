using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class VehicleUsageModel
    {

        public long? Id { get; set; }
        public string VehiclePhotoCollection { get; set; }
    }
}
