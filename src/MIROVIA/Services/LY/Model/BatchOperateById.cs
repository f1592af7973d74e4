using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 按ID批量操作
    /// </summary>
    public class BatchOperateById : BaseModel
    {
        /// <summary>
        /// 单据ID集合
        /// </summary>
        public List<string> IdCollection { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 是否打印快递：1是 0否
        /// </summary>
        public int? IsPrintExpress { get; set; }
    }
}
