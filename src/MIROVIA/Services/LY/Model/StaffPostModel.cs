namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工岗位（T_BD_STAFFPOST）
    /// </summary>
    public class StaffPostModel
    {
        public long? Id { get; set; }
        public long? PostId { get; set; }
        public int? Seq { get; set; }
        public string PostNumber { get; set; }
        public string PostName { get; set; }
    }
}
