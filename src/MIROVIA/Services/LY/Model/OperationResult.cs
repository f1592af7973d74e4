namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 操作结果（随客户模型传递，不对应数据库字段）
    /// </summary>
    public class OperationResult
    {
    }
}
