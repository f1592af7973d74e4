using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单转代理收款
    /// </summary>
    public class WaybillAgencyCollectionModel
    {
        public long? CustomerId { get; set; }
        public List<string> WaybillIds { get; set; }
    }
}
