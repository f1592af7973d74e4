/*
 * A waybill's photos held both as a single ImageUri and as an ImageList, together with its volume
 * rows, channel and status, on top of the BaseModel fields, with no logic of its own.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单图片
    /// </summary>
    public class WaybillPhotoModel : BaseModel
    {
        public string AnnexTypeNumber { get; set; }
        public string CustRemarks { get; set; }
        public string CustomerNumber { get; set; }
        /// <summary>
        /// ImageList and ImageUri sit side by side, and nothing here keeps them in agreement.
        /// </summary>
        public List<string> ImageList { get; set; }
        public string ImageUri { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        public string ShippingChannelName { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WaybillId { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber { get; set; }
        /// <summary>
        /// Volume detail rows reuse WayBillVolumeModel, and the list is null until it is assigned.
        /// </summary>
        public List<WayBillVolumeModel> wayBillVolumes { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string fileUrl { get; set; }
    }
}
