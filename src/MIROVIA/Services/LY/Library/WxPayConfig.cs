/*
 * Serves a single shared instance that reads the PC web-app credentials from appSettings on each
 * call.
 */
namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 微信 PC 网站应用（扫码登录）的 AppID 与密钥，取自 appSettings 的 WxAppID_PC、WxSecret_PC
    /// </summary>
    public class WxPayConfig
    {
        /// <summary>
        /// One instance for the whole process. The getters store nothing, so the instance holds no
        /// state of its own.
        /// </summary>
        private static readonly WxPayConfig config = new WxPayConfig();

        public static WxPayConfig GetConfig()
        {
            return config;
        }

        public string GetAppID_PC()
        {
            return ConfigHelper.GetConfigValue("WxAppID_PC");
        }

        public string GetAppSecret_PC()
        {
            return ConfigHelper.GetConfigValue("WxSecret_PC");
        }
    }
}
