namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 导入运单
    /// </summary>
    public class ImportWayBillModel
    {
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        public string FilePath { get; set; }
    }
}
