using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子（新）
    /// </summary>
    public class NewContainerModel : ContainerModel
    {
        /// <summary>
        /// ClearanceCompany
        /// </summary>
        public string ClearanceCompany { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// Deliver
        /// </summary>
        public string Deliver { get; set; }
        /// <summary>
        /// DeliverId
        /// </summary>
        public long? DeliverId { get; set; }
        /// <summary>
        /// EmptyContainerDate
        /// </summary>
        public DateTime? EmptyContainerDate { get; set; }
        /// <summary>
        /// EstimatedArrivalDate
        /// </summary>
        public string EstimatedArrivalDate { get; set; }
        /// <summary>
        /// ExpectedDeliveryDate
        /// </summary>
        public string ExpectedDeliveryDate { get; set; }
        /// <summary>
        /// ExtendInfo
        /// </summary>
        public ContainerExtendModel ExtendInfo { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// LadingNo
        /// </summary>
        public string LadingNo { get; set; }
        /// <summary>
        /// 装柜日期
        /// </summary>
        public DateTime? LoadingDate { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public string ModifyDate { get; set; }
        /// <summary>
        /// OrderType
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// PhotoCollection
        /// </summary>
        public List<CabinetPhotoModel> PhotoCollection { get; set; }
        /// <summary>
        /// PicUrl
        /// </summary>
        public string PicUrl { get; set; }
        /// <summary>
        /// Plant
        /// </summary>
        public string Plant { get; set; }
        /// <summary>
        /// Shipments
        /// </summary>
        public string Shipments { get; set; }
        /// <summary>
        /// Trailer
        /// </summary>
        public string Trailer { get; set; }
    }
}
