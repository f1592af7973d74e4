namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 推送结果类型（未设置时为 0）
    /// </summary>
    public enum ResultType
    {
        Success = 1,
        Fail = 2,
        Error = 3
    }
}
