using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量运单操作
    /// </summary>
    public class BatchWaybillModel : BaseModel
    {
        public string SortField { get; set; }
        public List<string> WaybillIds { get; set; }
        /// <summary>
        /// Copies
        /// </summary>
        public int? Copies { get; set; }

        /// <summary>
        /// HY_LABELList
        /// </summary>
        public List<HY_LABELModel2> HY_LABELList { get; set; }

        /// <summary>
        /// PaperSize
        /// </summary>
        public string PaperSize { get; set; }

        /// <summary>
        /// QTYS
        /// </summary>
        public List<int> QTYS { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? Qty { get; set; }
        /// <summary>
        /// 语言（EN等）
        /// </summary>
        public string LanguageNumber { get; set; }
    }
}
