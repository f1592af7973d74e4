/*
 * Wraps waybill numbers for a fee query; the list starts null.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 查询运单费用
    /// </summary>
    public class QueryWaybillFeeInfo
    {
        public List<string> WayBillNumbers { get; set; }
    }
}
