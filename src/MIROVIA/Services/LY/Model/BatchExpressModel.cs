/*
 * Carries a batch forecast of express parcels for one customer and stock. Express numbers arrive
 * both as plain strings in ExpressCollection and as items in batchtExpressCollection, with goods
 * details shared by the batch. IsNowDelivery is a string flag paired with NowDeliveryOrder, a full
 * WayBillModel.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递批量预报
    /// </summary>
    public class BatchExpressModel
    {
        public string CompanyId { get; set; }
        public long? CustomerId { get; set; }
        public List<string> ExpressCollection { get; set; }
        public string ExpressCompany { get; set; }
        public string GoodsName { get; set; }
        public long? GoodsNatureId { get; set; }
        public decimal? GoodsValue { get; set; }
        public long? GroupId { get; set; }
        public int? IsOpen { get; set; }
        public decimal? PCS { get; set; }
        public List<ExpressPModel> ProductCollection { get; set; }
        public string Remarks { get; set; }
        public string StockId { get; set; }
        public string Type { get; set; }
        public List<BatchForecastExpressModel> batchtExpressCollection { get; set; }
        public string IsNowDelivery { get; set; }
        public WayBillModel NowDeliveryOrder { get; set; }
    }
}
