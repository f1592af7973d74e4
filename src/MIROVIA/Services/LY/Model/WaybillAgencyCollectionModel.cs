using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单转代理收款
    /// </summary>
    public class WaybillAgencyCollectionModel
    {
        /// <summary>
        /// 客户Id
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 运单Id
        /// </summary>
        public List<string> WaybillIds { get; set; }
    }
}
