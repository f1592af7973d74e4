using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 海运入仓请求报文
    /// </summary>
    public class WstSeaStockInRequest
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string po_number { get; set; }
        /// <summary>
        /// 图片链接
        /// </summary>
        public List<string> image_url { get; set; }
        /// <summary>
        /// 关联单号
        /// </summary>
        public string reference_tracking_number { get; set; }
        /// <summary>
        /// 包裹数量
        /// </summary>
        public decimal parcel_quantity { get; set; }
        /// <summary>
        /// 代收服务费
        /// </summary>
        public decimal help_pay { get; set; }
        /// <summary>
        /// 货架号(箱号)
        /// </summary>
        public string box_id { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string supplier { get; set; }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string telephone { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string customer_marking { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public int warehouse_id { get; set; }
        /// <summary>
        /// 装箱明细
        /// </summary>
        public List<SeaStockInItem> order_packing_list { get; set; }
    }
}
