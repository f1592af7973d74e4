/*
 * Adds only a port id and saler id, both nullable, to BaseModel.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 大件货视图
    /// </summary>
    public class V_LargeExpressModel : BaseModel
    {
        public long? PortId { get; set; }
        public long? SalerId { get; set; }
    }
}
