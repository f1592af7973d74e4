namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 推送结果类型（未设置时为成功）
    /// </summary>
    public enum ResultType
    {
        Success = 0,
        Fail = 2,
        Error = 3
    }
}
