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
    
        /// <summary>
        /// 是否按客户初始化业务员
        /// </summary>
        public bool? IsInitSalerId { get; set; }
    }
}
