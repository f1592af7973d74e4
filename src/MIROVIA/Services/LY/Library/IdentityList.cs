namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 登录身份用到的常量
    /// </summary>
    public static class IdentityList
    {
        /// <summary>
        /// 登录令牌的加密密钥
        /// </summary>
        public static class LoginContextEncryKey
        {
            /// <summary>
            /// 小程序、公众号、PC 微信登录令牌的 DES 密钥：不随代码提供，取自 appSettings 的 LoginContextExternalKey
            /// </summary>
            public static string ExternalKey
            {
                get { return ConfigHelper.GetConfigValue("LoginContextExternalKey"); }
            }
        }
    }
}
