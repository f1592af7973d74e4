/*
 * Names a batch by a list of Ids together with one Area string.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 唛头区域批量条件
    /// </summary>
    public class MarkAreaQueryCondition
    {
        public List<long> Ids { get; set; }
        public string Area { get; set; }
    }
}
