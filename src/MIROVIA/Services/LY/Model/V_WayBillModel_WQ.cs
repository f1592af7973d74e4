using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单（WQ视图）
    /// </summary>
    public class V_WayBillModel_WQ
    {
        /// <summary>
        /// ChargeVolume
        /// </summary>
        public decimal? ChargeVolume { get; set; }
        /// <summary>
        /// CurrencyNumber
        /// </summary>
        public string CurrencyNumber { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 派送日期
        /// </summary>
        public DateTime? DeliveryDate { get; set; }
        /// <summary>
        /// ExchangeRate
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// ExpenseTypeName
        /// </summary>
        public string ExpenseTypeName { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal? Freight { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 高
        /// </summary>
        public decimal? Height { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 柜号（内部编号）
        /// </summary>
        public string InsideNO { get; set; }
        /// <summary>
        /// 长
        /// </summary>
        public decimal? Length { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// OtherTotalCost
        /// </summary>
        public decimal? OtherTotalCost { get; set; }
        /// <summary>
        /// 目的港
        /// </summary>
        public string PortName { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }
        /// <summary>
        /// 入仓日期
        /// </summary>
        public DateTime? StorageDate { get; set; }
        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// WaybillNumber
        /// </summary>
        public string WaybillNumber { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        /// <summary>
        /// 宽
        /// </summary>
        public decimal? Width { get; set; }
        /// <summary>
        /// WriteOffStatus
        /// </summary>
        public string WriteOffStatus { get; set; }
    }
}
