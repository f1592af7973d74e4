/*
 * Exposes the JT interface settings as static read-only properties. Each getter calls
 * ConfigHelper.GetConfigValue with its key on every access, so this class stores nothing itself
 * and returns whatever ConfigHelper gives at that moment.
 */
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// JT 接口的账号、密钥与地址，取自 appSettings 的 JTAPI_* 项
    /// </summary>
    public static class JTAPIIdentityConfig
    {
        public static string username => ConfigHelper.GetConfigValue("JTAPI_username");
        public static string api_key => ConfigHelper.GetConfigValue("JTAPI_api_key");
        public static string cuscode => ConfigHelper.GetConfigValue("JTAPI_cuscode");
        public static string createorder_key => ConfigHelper.GetConfigValue("JTAPI_createorder_key");
        public static string createorder_url => ConfigHelper.GetConfigValue("JTAPI_createorder_url");
        public static string getlabel_url => ConfigHelper.GetConfigValue("JTAPI_getlabel_url");
        /// <summary>
        /// The key read here is spelled JTAPI_gettrackinf_url, unlike gettrackinginfo_key below, so
        /// the config entry must use this exact spelling.
        /// </summary>
        public static string gettrackinf_url => ConfigHelper.GetConfigValue("JTAPI_gettrackinf_url");
        public static string gettrackinginfo_key => ConfigHelper.GetConfigValue("JTAPI_gettrackinginfo_key");
        public static string labelpath => ConfigHelper.GetConfigValue("JTAPI_labelpath");
        public static string eccompanyid => ConfigHelper.GetConfigValue("JTAPI_eccompanyid");
    }
}
