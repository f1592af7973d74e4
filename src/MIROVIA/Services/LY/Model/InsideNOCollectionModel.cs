using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子内部编号集合（打印、导出、卸货的参数）
    /// </summary>
    public class InsideNOCollectionModel
    {
        /// <summary>
        /// 柜子内部编号集合
        /// </summary>
        public List<string> InsideNOCollection { get; set; }

        /// <summary>
        /// 运单ID集合
        /// </summary>
        public List<long?> IdCollection { get; set; }

        /// <summary>
        /// 是否打印快递单号（0否）
        /// </summary>
        public int IsPrintExpress { get; set; }

        /// <summary>
        /// 运输方式名称
        /// </summary>
        public string MethodTypeName { get; set; }

        /// <summary>
        /// 访问令牌
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 运单号
        /// </summary>
        public string WayBillNumber { get; set; }

        /// <summary>
        /// 卸载件数
        /// </summary>
        public int? UnloadQty { get; set; }

        /// <summary>
        /// 入仓时间范围（开始 - 结束）
        /// </summary>
        public string time { get; set; }

        /// <summary>
        /// 调用端类型
        /// </summary>
        public string type { get; set; }
    }
}
