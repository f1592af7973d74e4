using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 唛头查询：按关键字查询唛头编码
    /// </summary>
    public class MarksModel
    {
        /// <summary>
        /// 关键字
        /// </summary>
        public string Keywords { get; set; }
        /// <summary>
        /// 匹配的唛头编码
        /// </summary>
        public List<string> Marks { get; set; }
    }
}
