namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工岗位（T_BD_STAFFPOST）
    /// </summary>
    public class StaffPostModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 岗位ID
        /// </summary>
        public long? PostId { get; set; }
        /// <summary>
        /// 顺序
        /// </summary>
        public int? Seq { get; set; }
        /// <summary>
        /// 岗位代码
        /// </summary>
        public string PostNumber { get; set; }
        /// <summary>
        /// 岗位名称
        /// </summary>
        public string PostName { get; set; }
    }
}
