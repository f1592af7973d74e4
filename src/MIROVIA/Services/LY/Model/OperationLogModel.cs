namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OperationLogModel
    {
        /// <summary>
        /// 操作人ID
        /// </summary>
        public long? UserId { get; set; }
        /// <summary>
        /// 单据ID
        /// </summary>
        public long? BillId { get; set; }
        /// <summary>
        /// 表名
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public string OperateDate { get; set; }
        /// <summary>
        /// 操作类型
        /// </summary>
        public string OperateType { get; set; }
        /// <summary>
        /// 操作内容
        /// </summary>
        public string Contents { get; set; }
        /// <summary>
        /// 单据数据（JSON）
        /// </summary>
        public string JsonData { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
    }
}
