namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 离线推送消息（T_BD_OFFLINEPUSHMESSAGE）
    /// </summary>
    public class OfflinePushMessageModel
    {
        public long? Id { get; set; }
        public string OpenId { get; set; }
        public string NickName { get; set; }
        public string Content { get; set; }
        public string UserName { get; set; }
        public string Scene { get; set; }
        public string CreateDate { get; set; }
        public string PushDate { get; set; }
        public string Status { get; set; }
        public string Token { get; set; }
    }
}
