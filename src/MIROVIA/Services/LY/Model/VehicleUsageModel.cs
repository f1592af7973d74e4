/*
 * Holds one vehicle usage record: the vehicle number and user id, start and return kilometres,
 * departure and return times, farthest point, refuelling amount, remarks and a list of vehicle
 * photos.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 车辆使用记录
    /// </summary>
    public class VehicleUsageModel
    {
        public long? Id { get; set; }
        public string VehicleNO { get; set; }
        public long? UserId { get; set; }
        public decimal? StartKilometres { get; set; }
        public decimal? ReturnKilometres { get; set; }
        /// <summary>
        /// DepartureTime and ReturnTime are strings, so this class enforces no date format; readers
        /// must parse them.
        /// </summary>
        public string DepartureTime { get; set; }
        public string ReturnTime { get; set; }
        public string FarthestPoint { get; set; }
        public decimal? RefuelingAmount { get; set; }
        public string Remarks { get; set; }
        public List<VehiclePhotoModel> VehiclePhotoCollection { get; set; }
    }
}
