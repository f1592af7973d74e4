using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 首页统计
    /// </summary>
    public class HomePageModel
    {
    }
}
