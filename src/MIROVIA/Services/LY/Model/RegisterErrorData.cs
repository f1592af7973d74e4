namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 17track 注册被拒的单号
    /// </summary>
    public class RegisterErrorData
    {
        /// <summary>
        /// 追踪号
        /// </summary>
        public string number { get; set; }
        /// <summary>
        /// 自定义标签（运单ID）
        /// </summary>
        public string tag { get; set; }
        /// <summary>
        /// 错误
        /// </summary>
        public RegisterError error { get; set; }
    }
}
