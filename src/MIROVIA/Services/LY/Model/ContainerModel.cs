using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子
    /// </summary>
    public class ContainerModel : BaseModel
    {
        /// <summary>
        /// ArrivalWarehouseDate
        /// </summary>
        public DateTime? ArrivalWarehouseDate { get; set; }
        /// <summary>
        /// CMHC
        /// </summary>
        public string CMHC { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// CustomerIds
        /// </summary>
        public string CustomerIds { get; set; }
        /// <summary>
        /// DeliverId
        /// </summary>
        public long? DeliverId { get; set; }
        /// <summary>
        /// EmptyContainerDate
        /// </summary>
        public DateTime? EmptyContainerDate { get; set; }
        /// <summary>
        /// EndPortId
        /// </summary>
        public long? EndPortId { get; set; }
        /// <summary>
        /// EndPortName
        /// </summary>
        public string EndPortName { get; set; }
        /// <summary>
        /// EndPortNumber
        /// </summary>
        public string EndPortNumber { get; set; }
        /// <summary>
        /// EstimatedArrivalDate
        /// </summary>
        public string EstimatedArrivalDate { get; set; }
        /// <summary>
        /// ExpectedDeliveryDate
        /// </summary>
        public string ExpectedDeliveryDate { get; set; }
        /// <summary>
        /// ExportType
        /// </summary>
        public string ExportType { get; set; }
        /// <summary>
        /// ExtendInfo
        /// </summary>
        public ContainerExtendModel ExtendInfo { get; set; }
        /// <summary>
        /// ExternalNO
        /// </summary>
        public string ExternalNO { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// ID集合，逗号分隔
        /// </summary>
        public string Ids { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// JsonToString
        /// </summary>
        public string JsonToString { get; set; }
        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public string ModifyDate { get; set; }
        /// <summary>
        /// NewTrack
        /// </summary>
        public string NewTrack { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// OrderType
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// PhotoCollection
        /// </summary>
        public List<CabinetPhotoModel> PhotoCollection { get; set; }
        /// <summary>
        /// ProductName
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// ReconciliationStatus
        /// </summary>
        public string ReconciliationStatus { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// RentFreeDate
        /// </summary>
        public DateTime? RentFreeDate { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// StartDate
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public long? STOCKID { get; set; }
        /// <summary>
        /// UnpackingDate
        /// </summary>
        public DateTime? UnpackingDate { get; set; }
        /// <summary>
        /// WayBillCollection
        /// </summary>
        public List<ContainerWaybillModel> WayBillCollection { get; set; }
        /// <summary>
        /// 访问令牌
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 派送商
        /// </summary>
        public string Deliver { get; set; }
        /// <summary>
        /// LadingNo
        /// </summary>
        public string LadingNo { get; set; }

        /// CreateDate
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// ReceivableId
        /// </summary>
        public long? ReceivableId { get; set; }
        /// <summary>
        /// ShipCompanyName
        /// </summary>
        public string ShipCompanyName { get; set; }
    }
}
