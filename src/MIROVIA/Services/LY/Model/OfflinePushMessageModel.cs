using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 离线推送消息
    /// </summary>
    public class OfflinePushMessageModel
    {
        public string Content { get; set; }
        public string OpenId { get; set; }
        public string Token { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? Id { get; set; }
        public string NickName { get; set; }
        public DateTime? PushDate { get; set; }
        public string Scene { get; set; }
        public int? Status { get; set; }
        public string UserName { get; set; }
    }
}
