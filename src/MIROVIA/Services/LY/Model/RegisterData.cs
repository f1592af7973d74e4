namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 17track 注册单号
    /// </summary>
    public class RegisterData
    {
        /// <summary>
        /// 追踪号
        /// </summary>
        public string number { get; set; }
        /// <summary>
        /// 运输商代码
        /// </summary>
        public int carrier { get; set; }
        /// <summary>
        /// 自定义标签（运单ID）
        /// </summary>
        public string tag { get; set; }
    }
}
