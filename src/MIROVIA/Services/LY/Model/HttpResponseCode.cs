namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 接口结果码
    /// </summary>
    public static class HttpResponseCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        public const int Success = 1;
        /// <summary>
        /// 失败
        /// </summary>
        public const int Fail = 0;
    }
}
