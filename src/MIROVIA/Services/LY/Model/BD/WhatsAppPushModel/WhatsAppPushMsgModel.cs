namespace MIROVIA.Services.LY.Model.BD.WhatsAppPushModel
{
    /// <summary>
    /// WhatsApp 待推送消息
    /// </summary>
    public class WhatsAppPushMsgModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 推送号码
        /// </summary>
        public string PushPhone { get; set; }
    }
}
