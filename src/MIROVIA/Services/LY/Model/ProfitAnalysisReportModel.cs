using System;
using System.ComponentModel;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 利润分析报表：列按报表的查询结果排列（运单一级的列在同一运单/柜子内合并），其后是只作筛选的条件
    /// </summary>
    public class ProfitAnalysisReportModel : BaseModel
    {
        /// <summary>
        /// 收货单号
        /// </summary>
        [Description("收货单号")]
        [MergeColumn]
        public string Number { get; set; }
        /// <summary>
        /// 柜号
        /// </summary>
        [Description("柜号")]
        [MergeColumn]
        public string InsideNo { get; set; }
        /// <summary>
        /// 外部柜号
        /// </summary>
        [Description("外部柜号")]
        [MergeColumn]
        public string ExternalNo { get; set; }
        /// <summary>
        /// 国际单号
        /// </summary>
        [Description("国际单号")]
        [MergeColumn]
        public string TrackNo { get; set; }
        /// <summary>
        /// 装柜日期
        /// </summary>
        [Description("装柜日期")]
        [MergeColumn]
        public string LoadingDate { get; set; }
        /// <summary>
        /// 入库日期
        /// </summary>
        [Description("入库日期")]
        [MergeColumn]
        public string CreatedDate { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        [Description("唛头")]
        [MergeColumn]
        public string Marks { get; set; }
        /// <summary>
        /// 运输方式
        /// </summary>
        [Description("运输方式")]
        [MergeColumn]
        public string ShippingMethod { get; set; }
        /// <summary>
        /// 货物品名
        /// </summary>
        [Description("货物品名")]
        [MergeColumn]
        public string GoodsName { get; set; }
        /// <summary>
        /// 件数
        /// </summary>
        [Description("件数")]
        [MergeColumn]
        public decimal? QTY { get; set; }
        /// <summary>
        /// 体积（入库）
        /// </summary>
        [Description("体积（入库）")]
        [MergeColumn]
        public decimal? Volume { get; set; }
        /// <summary>
        /// 重量（入库）
        /// </summary>
        [Description("重量（入库）")]
        [MergeColumn]
        public decimal? Weight { get; set; }
        /// <summary>
        /// 销售员
        /// </summary>
        [Description("销售员")]
        [MergeColumn]
        public string SalerName { get; set; }
        /// <summary>
        /// 归属客服
        /// </summary>
        [Description("归属客服")]
        [MergeColumn]
        public string CustServiceName { get; set; }
        /// <summary>
        /// 销售渠道
        /// </summary>
        [Description("销售渠道")]
        [MergeColumn]
        public string ShippingChannel { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        [Description("仓库")]
        [MergeColumn]
        public string WarehouseName { get; set; }
        /// <summary>
        /// 始发港
        /// </summary>
        [Description("始发港")]
        [MergeColumn]
        public string FromPortName { get; set; }
        /// <summary>
        /// 目的港
        /// </summary>
        [Description("目的港")]
        [MergeColumn]
        public string EndPortName { get; set; }
        /// <summary>
        /// 提单号
        /// </summary>
        [Description("提单号")]
        [MergeColumn]
        public string LadingNo { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        [Description("客户名称")]
        [MergeColumn]
        public string CustomerName { get; set; }
        /// <summary>
        /// 货物性质
        /// </summary>
        [Description("货物性质")]
        [MergeColumn]
        public string GoodsNature { get; set; }
        /// <summary>
        /// 货值
        /// </summary>
        [Description("货值")]
        [MergeColumn]
        public decimal? ActualDeclaredValue { get; set; }
        /// <summary>
        /// 打包日期
        /// </summary>
        [Description("打包日期")]
        [MergeColumn]
        public DateTime? PackDate { get; set; }
        /// <summary>
        /// 开船日期
        /// </summary>
        [Description("开船日期")]
        [MergeColumn]
        public DateTime? ShippingDate { get; set; }
        /// <summary>
        /// 到港日期
        /// </summary>
        [Description("到港日期")]
        [MergeColumn]
        public DateTime? EndPortDate { get; set; }
        /// <summary>
        /// 消费税
        /// </summary>
        [Description("消费税")]
        [MergeColumn]
        public decimal? ConsumptionTax { get; set; }
        /// <summary>
        /// 垫付费
        /// </summary>
        [Description("垫付费")]
        [MergeColumn]
        public decimal? Advance { get; set; }
        /// <summary>
        /// 计费体积/重量
        /// </summary>
        [Description("计费体积/重量")]
        public decimal? ChargeQuantity { get; set; }
        /// <summary>
        /// 单价(应收)
        /// </summary>
        [Description("单价(应收)")]
        public decimal? receUnitPrice { get; set; }
        /// <summary>
        /// 应收费用类型Id
        /// </summary>
        [Description("应收费用类型Id")]
        public long? ReceExpensiveTypeId { get; set; }
        /// <summary>
        /// 应收费用类型
        /// </summary>
        [Description("应收费用类型")]
        public string ReceExpensiveType { get; set; }
        /// <summary>
        /// 应收币别
        /// </summary>
        [Description("应收币别")]
        public string ReceCurrency { get; set; }
        /// <summary>
        /// 应收金额(本位币)
        /// </summary>
        [Description("应收金额(本位币)")]
        public decimal? ReceAmount { get; set; }
        /// <summary>
        /// 应收金额CNY
        /// </summary>
        [Description("应收金额CNY")]
        public decimal? ReceAmount_R { get; set; }
        /// <summary>
        /// 收款状态
        /// </summary>
        [Description("收款状态")]
        public string ReceStatue { get; set; }
        /// <summary>
        /// 服务商
        /// </summary>
        [Description("服务商")]
        public string ServerName { get; set; }
        /// <summary>
        /// 应付费用类型Id
        /// </summary>
        [Description("应付费用类型Id")]
        public long? PayExpensiveTypeId { get; set; }
        /// <summary>
        /// 应付费用类型
        /// </summary>
        [Description("应付费用类型")]
        public string PayExpensiveType { get; set; }
        /// <summary>
        /// 应付币别
        /// </summary>
        [Description("应付币别")]
        public string PayCurrency { get; set; }
        /// <summary>
        /// 应付金额(本位币)
        /// </summary>
        [Description("应付金额(本位币)")]
        public decimal? PayAmount { get; set; }
        /// <summary>
        /// 应付金额CNY
        /// </summary>
        [Description("应付金额CNY")]
        public decimal? PayAmount_R { get; set; }
        /// <summary>
        /// 付款状态
        /// </summary>
        [Description("付款状态")]
        public string PayStatue { get; set; }
        /// <summary>
        /// 应收合计
        /// </summary>
        [Description("应收合计")]
        [MergeColumn]
        public decimal? TotalReceAmount { get; set; }
        /// <summary>
        /// 应付合计
        /// </summary>
        [Description("应付合计")]
        [MergeColumn]
        public decimal? TotalPayAmount { get; set; }
        /// <summary>
        /// 利润
        /// </summary>
        [Description("利润")]
        [MergeColumn]
        public decimal? TotalProfit { get; set; }
        /// <summary>
        /// 归属客服（筛选）
        /// </summary>
        public long? CustServiceId { get; set; }
        /// <summary>
        /// 目的港（筛选）
        /// </summary>
        public long? EndPortId { get; set; }
        /// <summary>
        /// 始发港（筛选）
        /// </summary>
        public long? FromPortId { get; set; }
        /// <summary>
        /// 销售员（筛选）
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 服务商（筛选）
        /// </summary>
        public long? ServerId { get; set; }
        /// <summary>
        /// 销售渠道（筛选）
        /// </summary>
        public long? ShippingChannelId { get; set; }
        /// <summary>
        /// 运输方式（筛选）
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// 仓库（筛选）
        /// </summary>
        public long? StockId { get; set; }
    }
}
