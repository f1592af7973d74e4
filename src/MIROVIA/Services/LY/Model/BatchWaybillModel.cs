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
    }
}
