namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 海运入仓装箱明细
    /// </summary>
    public class SeaStockInItem
    {
        /// <summary>
        /// 客户SKU
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 体积 长*宽*高
        /// </summary>
        public string volumetric_details { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal weight { get; set; }
        /// <summary>
        /// 包裹数量
        /// </summary>
        public decimal parcel_quantity { get; set; }
    }
}
