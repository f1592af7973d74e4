namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 离线推送消息（T_BD_OFFLINEPUSHMESSAGE）
    /// </summary>
    public class OfflinePushMessageModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// openid
        /// </summary>
        public string OpenId { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string NickName { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 场景
        /// </summary>
        public string Scene { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 推送日期
        /// </summary>
        public string PushDate { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 登录令牌
        /// </summary>
        public string Token { get; set; }
    }
}
