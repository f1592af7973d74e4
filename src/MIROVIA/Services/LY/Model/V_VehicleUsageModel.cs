/*
 * Records one vehicle use: who drove, odometer readings, times, refuelling and photos, with no
 * logic of its own.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 车辆使用记录视图
    /// </summary>
    public class V_VehicleUsageModel : BaseModel
    {
        public long? Id { get; set; }
        public string VehicleNO { get; set; }
        public long? UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Both odometer readings are nullable decimals, so either can be absent.
        /// </summary>
        public decimal? StartKilometres { get; set; }
        public decimal? ReturnKilometres { get; set; }
        /// <summary>
        /// Times are strings, unparsed here.
        /// </summary>
        public string DepartureTime { get; set; }
        public string ReturnTime { get; set; }
        public string FarthestPoint { get; set; }
        public decimal? RefuelingAmount { get; set; }
        public string Remarks { get; set; }
        public string CreateDate { get; set; }
        public List<VehiclePhotoModel> VehiclePhotoCollection { get; set; }
    }
}
