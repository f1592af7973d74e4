using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 应收账单
    /// </summary>
    public class ReceivableModel
    {
        /// <summary>
        /// 明细
        /// </summary>
        public List<ReceivableEntryModel> EntityCollection { get; set; }
    }
}
