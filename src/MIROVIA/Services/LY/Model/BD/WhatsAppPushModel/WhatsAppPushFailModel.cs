namespace MIROVIA.Services.LY.Model.BD.WhatsAppPushModel
{
    /// <summary>
    /// WhatsApp 推送失败记录
    /// </summary>
    public class WhatsAppPushFailModel
    {
        public long? Id { get; set; }
        public string FailReason { get; set; }
    }
}
