using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单应收
    /// </summary>
    public class WaybillReceivableModel : BaseModel
    {
        public decimal? ActualDeclaredValue { get; set; }
        public long? CompanyId { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        public long? CustServiceId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        public string ExpenseTypeNumber { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string GoodsName { get; set; }
        public long? GoodsNatureId { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 内部单号
        /// </summary>
        public string InsideNO { get; set; }
        public List<string> ListKeywords { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string Number { get; set; }
        public int? PayType { get; set; }
        /// <summary>
        /// 港口ID
        /// </summary>
        public long? PortId { get; set; }
        public string PortNumber { get; set; }
        public string Quality { get; set; }
        public long? ReceivableId { get; set; }
        public string ReceivableStatus { get; set; }
        public long? STOCKID { get; set; }
        /// <summary>
        /// 销售员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 应收单号
        /// </summary>
        public string ReceivableNo { get; set; }
        /// <summary>
        /// 未核销金额
        /// </summary>
        public decimal? UnverifiedAmount { get; set; }
        public int? SearchType { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        public string StatementIds { get; set; }
        public string StatementNumber { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        public string WaybillIds { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
        public string WriteoffStatus { get; set; }
        public string rowType { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }

        /// <summary>
        /// 币种编码
        /// </summary>
        public string CurrencyNumber { get; set; }

        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }

        /// <summary>
        /// ReceivableIdName
        /// </summary>
        public string ReceivableIdName { get; set; }
        /// <summary>
        /// 费用类型名称
        /// </summary>
        public string ExpenseTypeName { get; set; }
        /// <summary>
        /// 费用类型英文名
        /// </summary>
        public string ExpenseTypeEnName { get; set; }

        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }

        /// <summary>
        /// 港口
        /// </summary>
        public string PortName { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }

        /// <summary>
        /// ShippingChannelName
        /// </summary>
        public string ShippingChannelName { get; set; }

        /// <summary>
        /// 入库日期
        /// </summary>
        public string StorageDate { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
    }
}
