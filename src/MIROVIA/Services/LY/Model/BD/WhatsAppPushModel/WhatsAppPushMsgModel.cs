namespace MIROVIA.Services.LY.Model.BD.WhatsAppPushModel
{
    /// <summary>
    /// WhatsApp 待推送消息
    /// </summary>
    public class WhatsAppPushMsgModel
    {
        public long? Id { get; set; }
        public string Message { get; set; }
        public string PushPhone { get; set; }
    }
}
