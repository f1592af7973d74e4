namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工所属公司（T_BD_STAFFCOMPANY）
    /// </summary>
    public class StaffCompanyModel
    {
        /// <summary>
        /// 员工ID
        /// </summary>
        public long? StaffId { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
    }
}
