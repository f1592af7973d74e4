namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 接口返回码：1 成功，0 失败
    /// </summary>
    public static class HttpResponseCode
    {
        public const int Success = 1;
        public const int Fail = 0;
    }
}
