namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 操作日志视图
    /// </summary>
    public class V_OperationLogModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
    }
}
