using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 到货快递
    /// </summary>
    public class ExpressModel : BaseModel
    {
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// CustomerCode
        /// </summary>
        public string CustomerCode { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// CustomsClearanceFee
        /// </summary>
        public decimal? CustomsClearanceFee { get; set; }
        /// <summary>
        /// DecimalPlace
        /// </summary>
        public int? DecimalPlace { get; set; }
        /// <summary>
        /// ExpressCompany
        /// </summary>
        public string ExpressCompany { get; set; }
        /// <summary>
        /// ExpressImage
        /// </summary>
        public string ExpressImage { get; set; }
        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNO { get; set; }
        /// <summary>
        /// ExpressNoFindWillWay
        /// </summary>
        public string ExpressNoFindWillWay { get; set; }
        /// <summary>
        /// ExpressTel
        /// </summary>
        public string ExpressTel { get; set; }
        /// <summary>
        /// ExpressType
        /// </summary>
        public string ExpressType { get; set; }
        /// <summary>
        /// FIMAGECOUNT
        /// </summary>
        public int? FIMAGECOUNT { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// GoodsNatureId
        /// </summary>
        public long? GoodsNatureId { get; set; }
        /// <summary>
        /// GoodsValue
        /// </summary>
        public decimal? GoodsValue { get; set; }
        /// <summary>
        /// GroupId
        /// </summary>
        public long? GroupId { get; set; }
        /// <summary>
        /// HasImageNoGoodsName
        /// </summary>
        public string HasImageNoGoodsName { get; set; }
        /// <summary>
        /// 高
        /// </summary>
        public decimal? Height { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// ImageId
        /// </summary>
        public string ImageId { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string ImageUri { get; set; }
        /// <summary>
        /// IsDelay
        /// </summary>
        public string IsDelay { get; set; }
        /// <summary>
        /// IsForecast
        /// </summary>
        public int? IsForecast { get; set; }
        /// <summary>
        /// IsGroup
        /// </summary>
        public string IsGroup { get; set; }
        /// <summary>
        /// IsLike
        /// </summary>
        public int? IsLike { get; set; }
        /// <summary>
        /// IsOrder
        /// </summary>
        public string IsOrder { get; set; }
        /// <summary>
        /// ISSHOWVLOUNM
        /// </summary>
        public string ISSHOWVLOUNM { get; set; }
        /// <summary>
        /// 长
        /// </summary>
        public decimal? Length { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// Omnipotent
        /// </summary>
        public string Omnipotent { get; set; }
        /// <summary>
        /// OnCustomsClearanceFee
        /// </summary>
        public string OnCustomsClearanceFee { get; set; }
        /// <summary>
        /// OnDeliveryAmount
        /// </summary>
        public string OnDeliveryAmount { get; set; }
        /// <summary>
        /// OrderNumber
        /// </summary>
        public string OrderNumber { get; set; }
        /// <summary>
        /// OrderStatus
        /// </summary>
        public string OrderStatus { get; set; }
        /// <summary>
        /// OrderType
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// PackingUserId
        /// </summary>
        public long? PackingUserId { get; set; }
        /// <summary>
        /// PaidAmount
        /// </summary>
        public decimal? PaidAmount { get; set; }
        /// <summary>
        /// PCS
        /// </summary>
        public int? PCS { get; set; }
        /// <summary>
        /// PDF
        /// </summary>
        public string PDF { get; set; }
        /// <summary>
        /// PhotoCollection
        /// </summary>
        public List<ExpressPhotoModel> PhotoCollection { get; set; }
        /// <summary>
        /// platform
        /// </summary>
        public string platform { get; set; }
        /// <summary>
        /// PLT
        /// </summary>
        public int? PLT { get; set; }
        /// <summary>
        /// PrimaryId
        /// </summary>
        public long? PrimaryId { get; set; }
        /// <summary>
        /// PrintCount
        /// </summary>
        public int? PrintCount { get; set; }
        /// <summary>
        /// ProductCollection
        /// </summary>
        public List<ExpressPModel> ProductCollection { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }
        /// <summary>
        /// RemarkList
        /// </summary>
        public List<string> RemarkList { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// SaleerId
        /// </summary>
        public long? SaleerId { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string SalerName { get; set; }
        /// <summary>
        /// ShelfNO
        /// </summary>
        public string ShelfNO { get; set; }
        /// <summary>
        /// ShelfStatus
        /// </summary>
        public string ShelfStatus { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public long? StockId { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public string STOCKNAME { get; set; }
        /// <summary>
        /// 入仓日期
        /// </summary>
        public string StorageDate { get; set; }
        /// <summary>
        /// StuffUserId
        /// </summary>
        public long? StuffUserId { get; set; }
        /// <summary>
        /// type
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// VolumeCollection
        /// </summary>
        public List<ExpressVModel> VolumeCollection { get; set; }
        /// <summary>
        /// WaybillID
        /// </summary>
        public string WaybillID { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// 宽
        /// </summary>
        public decimal? Width { get; set; }
        /// <summary>
        /// 入库人ID
        /// </summary>
        public int? StorageID { get; set; }
        /// <summary>
        /// 英文品名
        /// </summary>
        public string GoodsEnName { get; set; }

        /// <summary>
        /// PackagType
        /// </summary>
        public string PackagType { get; set; }

        /// <summary>
        /// Size
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// 外部GUID
        /// </summary>
        public string GUID_WXW { get; set; }
    }
}
