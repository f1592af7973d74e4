using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// 推送WST的运单
    /// </summary>
    public class WstWayBillModel : BaseModel
    {
        public long? Id { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 公司ID（逗号分隔）
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public decimal? QTY { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// 货物名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 运输方式
        /// </summary>
        public string ShippingMethodName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 货架号
        /// </summary>
        public string ShelfNO { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string Supplier { get; set; }
        /// <summary>
        /// 货币单位
        /// </summary>
        public string SysmBOL { get; set; }
        /// <summary>
        /// 实际申报价值
        /// </summary>
        public decimal? ActualDeclaredValue { get; set; }
        /// <summary>
        /// 图片链接（逗号分隔）
        /// </summary>
        public string ImageList { get; set; }
        /// <summary>
        /// 推送失败次数
        /// </summary>
        public int? PushFailCount { get; set; }
        /// <summary>
        /// 体积明细
        /// </summary>
        public List<WayBillVolumeModel> Detail { get; set; }
    }
}
