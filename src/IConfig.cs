/*
 * Read-only configuration contract for WeChat payment: each getter hands back one setting, such as
 * app IDs, secrets, merchant number, certificate data, callback URL, IP or proxy.
 */
namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Implementations supply the values; only the report and log levels come back as int, and
    /// every other getter returns a string.
    /// </summary>
    public interface IConfig
    {
        //-------微信商户信息-------
        string GetAppID();

        //-------微信小程序信息-------
        string GetAppID_X();

        //-------微信扫码信息-------
        string GetAppID_PC();

        //-------微信-商户号-------
        string GetMchID();

        //-------微信-商户支付密钥-------
        string GetKey();

        //-------公众账号或小程序appsecret-------
        string GetAppSecret();

        //-------小程序appsecret-------
        string GetAppSecret_X();

        //-------扫码appsecret-------
        string GetAppSecret_PC();

        //-------证书路径-------
        string GetSSlCertPath();

        //-------证书路径-------
        string GetSSlCertPassword();

        //-------支付回调-------
        string GetNotifyUrl();

        //-------【IP地址】-------
        string GetIp();

        //-------【代理服务器设置】-------
        string GetProxyUrl();

        //-------【上报信息配置】-------
        int GetReportLevel();

        //-------【日志级别】-------
        int GetLogLevel();
    }
}
