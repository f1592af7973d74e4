using System.Configuration;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 配置读取：appSettings
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 数据库连接串（appSettings 的 ConnectString）
        /// </summary>
        public static string GetDBConnectionValue()
        {
            return GetConfigValue("ConnectString");
        }

        /// <summary>
        /// 取 appSettings 中 key 的值，没有时为空字符串
        /// </summary>
        public static string GetConfigValue(string key)
        {
            if (string.IsNullOrEmpty(key)) return "";
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
