using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 对接配置
    /// </summary>
    public class DockingConfigurationModel
    {
        /// <summary>
        /// AppKey
        /// </summary>
        public string AppKey { get; set; }
        /// <summary>
        /// AppSecret
        /// </summary>
        public string AppSecret { get; set; }
        /// <summary>
        /// AppToken
        /// </summary>
        public string AppToken { get; set; }
        /// <summary>
        /// CompanyName
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// CreateTime
        /// </summary>
        public DateTime? CreateTime { get; set; }
        /// <summary>
        /// CreateUserID
        /// </summary>
        public long? CreateUserID { get; set; }
        /// <summary>
        /// GetSearchFormate
        /// </summary>
        public string GetSearchFormate { get; set; }
        /// <summary>
        /// GetTokenUrl
        /// </summary>
        public string GetTokenUrl { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? ID { get; set; }
        /// <summary>
        /// LogisticsProvidersID
        /// </summary>
        public long? LogisticsProvidersID { get; set; }
        /// <summary>
        /// OtherKey
        /// </summary>
        public string OtherKey { get; set; }
        /// <summary>
        /// QueryTrackUrl
        /// </summary>
        public string QueryTrackUrl { get; set; }
        /// <summary>
        /// Service
        /// </summary>
        public string Service { get; set; }
        /// <summary>
        /// UpdateTime
        /// </summary>
        public DateTime? UpdateTime { get; set; }
        /// <summary>
        /// UpdateUserID
        /// </summary>
        public long? UpdateUserID { get; set; }
    }
}
