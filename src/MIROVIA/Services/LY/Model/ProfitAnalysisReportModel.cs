using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 利润分析报表
    /// </summary>
    public class ProfitAnalysisReportModel : BaseModel
    {
        /// <summary>
        /// CreatedDate
        /// </summary>
        public string CreatedDate { get; set; }
        /// <summary>
        /// CustServiceId
        /// </summary>
        public long? CustServiceId { get; set; }
        /// <summary>
        /// EndPortId
        /// </summary>
        public long? EndPortId { get; set; }
        /// <summary>
        /// ExternalNo
        /// </summary>
        public string ExternalNo { get; set; }
        /// <summary>
        /// FromPortId
        /// </summary>
        public long? FromPortId { get; set; }
        /// <summary>
        /// InsideNo
        /// </summary>
        public string InsideNo { get; set; }
        /// <summary>
        /// LadingNo
        /// </summary>
        public string LadingNo { get; set; }
        /// <summary>
        /// 装柜日期
        /// </summary>
        public string LoadingDate { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// PayExpensiveTypeId
        /// </summary>
        public long? PayExpensiveTypeId { get; set; }
        /// <summary>
        /// ReceExpensiveTypeId
        /// </summary>
        public long? ReceExpensiveTypeId { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// ServerId
        /// </summary>
        public long? ServerId { get; set; }
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public long? StockId { get; set; }
        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }
    }
}
