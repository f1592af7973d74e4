namespace MIROVIA.Services.LY.Model.BD.WhatsAppPushModel
{
    /// <summary>
    /// WhatsApp 推送失败记录
    /// </summary>
    public class WhatsAppPushFailModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 失败原因
        /// </summary>
        public string FailReason { get; set; }
    }
}
