/*
 * Carries a creator ID, a file path and a customer ID; the IDs are nullable, so an unset ID stays
 * distinct from zero.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 渠道单号文件
    /// </summary>
    public class ChannelNo
    {
        public long? CreaterId { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
    }
}
