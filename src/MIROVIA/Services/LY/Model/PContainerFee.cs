using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 请款单柜子费用
    /// </summary>
    public class PContainerFee
    {
    }
}
