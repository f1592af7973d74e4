namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量修改柜型
    /// </summary>
    public class BatchCabinetType
    {
        /// <summary>
        /// 柜子ID（逗号分隔）
        /// </summary>
        public string Ids { get; set; }

        /// <summary>
        /// 柜型ID
        /// </summary>
        public string CabinetType { get; set; }
    }
}
