namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 获取 Token 响应数据
    /// </summary>
    public class WstGetTokenResonse
    {
        /// <summary>
        /// Token 类型
        /// </summary>
        public string token_type { get; set; }
        /// <summary>
        /// Token
        /// </summary>
        public string access_token { get; set; }
        /// <summary>
        /// 有效秒数
        /// </summary>
        public int expires_in { get; set; }
    }
}
