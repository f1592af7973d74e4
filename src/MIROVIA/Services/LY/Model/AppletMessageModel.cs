namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 小程序/公众号推送消息（T_BD_PUSHMESSAGE）
    /// </summary>
    public class AppletMessageModel : BaseModel
    {
        public long? Id { get; set; }
        /// <summary>
        /// 接收者openid
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 接口调用凭证
        /// </summary>
        public string access_token { get; set; }
        /// <summary>
        /// 模板ID
        /// </summary>
        public string templateId { get; set; }
        /// <summary>
        /// 入库模板ID
        /// </summary>
        public string InStockTemplateId { get; set; }
        /// <summary>
        /// 状态模板ID
        /// </summary>
        public string StatusTemplateId { get; set; }
        /// <summary>
        /// 审核模板ID
        /// </summary>
        public string AuditTemplateId { get; set; }
        /// <summary>
        /// 线下模板ID
        /// </summary>
        public string OfflineTemplateId { get; set; }
        /// <summary>
        /// 催付模板
        /// </summary>
        public string ReminderTemplate { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string OrderId { get; set; }
        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNO { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public string OperationDate { get; set; }
        /// <summary>
        /// 费用
        /// </summary>
        public decimal? Freight { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public string Weight { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public string Volume { get; set; }
        /// <summary>
        /// 推送次数
        /// </summary>
        public int? PushCount { get; set; }
        /// <summary>
        /// 公司
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public string CustomerId { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 客户端ID
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 跳转地址
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 令牌
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Pwd { get; set; }
        public string Title { get; set; }
        public string Boby { get; set; }
    }
}
