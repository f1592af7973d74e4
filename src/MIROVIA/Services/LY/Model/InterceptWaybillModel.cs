/*
 * Carries waybill intercept input: a single Id and WaybillNumber, a list of Ids, a reason text and
 * a CreateUserId.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 拦截运单
    /// </summary>
    public class InterceptWaybillModel
    {
        public long? CreateUserId { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// Ids holds non-nullable longs, unlike Id, so no entry in the list can be null.
        /// </summary>
        public List<long> Ids { get; set; }
        public string Reason { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber { get; set; }
    }
}
