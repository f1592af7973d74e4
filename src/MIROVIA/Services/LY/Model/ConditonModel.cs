namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工下拉选项
    /// </summary>
    public class ConditonModel
    {

        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
}
