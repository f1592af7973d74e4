using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送单视图
    /// </summary>
    public class V_DeliveryOrderModel : DeliveryOrderModel
    {
        public string CompanyId { get; set; }
        public string ContainerNo { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? CreaterId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public decimal? DeliverVolume { get; set; }
        public string DeliveryDateInfo { get; set; }
        public string DeliveryIds { get; set; }
        public long? DeliveryOrderyMethodId { get; set; }
        public DateTime? ETADate { get; set; }
        public long? ExpressCompanyId { get; set; }
        public string ExpressNo { get; set; }
        public string ExternalNO { get; set; }
        public string GoodsName { get; set; }
        public decimal? GoodsValue { get; set; }
        public long? Id { get; set; }
        public string IdCard { get; set; }
        public string IsDeduction { get; set; }
        public string IsSaveTrack { get; set; }
        public string IsSelfPickup { get; set; }
        public string IsShowAddress { get; set; }
        public long? LineId { get; set; }
        public string Marks { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Note { get; set; }
        public string Number { get; set; }
        public string OperationType { get; set; }
        public List<DeliveryOrderPhotoModel> OrderPhotos { get; set; }
        public string OrderType { get; set; }
        public string PartitionArea { get; set; }
        public long? PickUpSiteId { get; set; }
        public string PickUpTime { get; set; }
        public decimal? QTY { get; set; }
        public string Remarks { get; set; }
        public long? SalerId { get; set; }
        public string ShipToADDR { get; set; }
        public string ShipToCity { get; set; }
        public string ShipToContact { get; set; }
        public string ShipToCountry { get; set; }
        public string ShipToPostCode { get; set; }
        public string ShipToState { get; set; }
        public string ShipToTel { get; set; }
        public string Status { get; set; }
        public string StorageDate { get; set; }
        public string TrackNo { get; set; }
        public DateTime? TransferDeliveryDate { get; set; }
        public DateTime? UnloadingDate { get; set; }
        public long? WaybillId { get; set; }
        public decimal? Weight { get; set; }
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
