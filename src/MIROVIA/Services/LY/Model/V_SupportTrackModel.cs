using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 轨迹（视图）
    /// </summary>
    public class V_SupportTrackModel : BaseModel
    {
        /// <summary>
        /// Code
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? ContainerId { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// ExpressQTY
        /// </summary>
        public decimal? ExpressQTY { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// IsCustomerSelect
        /// </summary>
        public int? IsCustomerSelect { get; set; }
        /// <summary>
        /// Location
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// MethodTypeName
        /// </summary>
        public string MethodTypeName { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// platform
        /// </summary>
        public string platform { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public string QTY { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// SearchType
        /// </summary>
        public int? SearchType { get; set; }
        /// <summary>
        /// SignForPhoto
        /// </summary>
        public List<WaybillPhotoModel> SignForPhoto { get; set; }
        /// <summary>
        /// TrackCode
        /// </summary>
        public string TrackCode { get; set; }
        /// <summary>
        /// TrackEnName
        /// </summary>
        public string TrackEnName { get; set; }
        /// <summary>
        /// TrackId
        /// </summary>
        public long? TrackId { get; set; }
        /// <summary>
        /// TrackKeywords
        /// </summary>
        public string TrackKeywords { get; set; }
        /// <summary>
        /// TrackName
        /// </summary>
        public string TrackName { get; set; }
        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }
        /// <summary>
        /// TrackType
        /// </summary>
        public string TrackType { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
