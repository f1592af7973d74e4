using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 入仓请求报文（空运）
    /// </summary>
    public class WstStockInRequest
    {
        /// <summary>
        /// 运单号
        /// </summary>
        public List<string> tracking_number { get; set; }
        /// <summary>
        /// 图片链接
        /// </summary>
        public List<List<string>> image_url { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public List<string> weight { get; set; }
        /// <summary>
        /// 包裹数量
        /// </summary>
        public List<string> parcel_quantity { get; set; }
        /// <summary>
        /// 代收服务费
        /// </summary>
        public List<string> help_pay { get; set; }
        /// <summary>
        /// 体积 长*宽*高*数量
        /// </summary>
        public List<string> volumetric_details { get; set; }
        /// <summary>
        /// 仓库备注
        /// </summary>
        public List<string> warehouse_remark { get; set; }
        /// <summary>
        /// 货架号
        /// </summary>
        public List<string> box_id { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public List<string> customer_marking { get; set; }
        /// <summary>
        /// 货物名称
        /// </summary>
        public List<string> product_name { get; set; }
        /// <summary>
        /// 货币单位
        /// </summary>
        public List<string> currency_code { get; set; }
        /// <summary>
        /// 实际申报价值
        /// </summary>
        public List<decimal> total { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public List<int> quantity { get; set; }
        /// <summary>
        /// 产品ID
        /// </summary>
        public List<string> product_type_id { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public int warehouse_id { get; set; }
    }
}
