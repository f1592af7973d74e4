namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 17track 错误信息
    /// </summary>
    public class RegisterError
    {
        /// <summary>
        /// 错误代码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string message { get; set; }
    }
}
