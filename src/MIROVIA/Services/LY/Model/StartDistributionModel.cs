using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 保存费用分摊
    /// </summary>
    public class StartDistributionModel
    {
        /// <summary>
        /// 分摊明细
        /// </summary>
        public List<DistributionModel> distributionModelList { get; set; }
    }
}
