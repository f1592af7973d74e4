/*
 * Extends DeliveryOrderModel with line, pick-up site, photo and tracking fields; it adds data only
 * and no logic.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送单视图
    /// </summary>
    public class V_DeliveryOrderModel : DeliveryOrderModel
    {
        public decimal? DeliverVolume { get; set; }
        /// <summary>
        /// These ids are text, unlike the nullable numeric LineId and PickUpSiteId.
        /// </summary>
        public string DeliveryIds { get; set; }
        public string IsSaveTrack { get; set; }
        public long? LineId { get; set; }
        public string OperationType { get; set; }
        public List<DeliveryOrderPhotoModel> OrderPhotos { get; set; }
        public long? PickUpSiteId { get; set; }
        /// <summary>
        /// PickUpTime is a string, so no date parsing or format check happens in this class.
        /// </summary>
        public string PickUpTime { get; set; }
        /// <summary>
        /// PickUpSiteAddress
        /// </summary>
        public string PickUpSiteAddress { get; set; }

        /// <summary>
        /// PickUpSiteName
        /// </summary>
        public string PickUpSiteName { get; set; }

        /// <summary>
        /// PickUpTel
        /// </summary>
        public string PickUpTel { get; set; }

        /// <summary>
        /// UpdateRemarks
        /// </summary>
        public string UpdateRemarks { get; set; }
    }
}
