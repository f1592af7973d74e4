namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工所属公司（T_BD_STAFFCOMPANY）
    /// </summary>
    public class StaffCompanyModel
    {
        public long? StaffId { get; set; }
        public long? CompanyId { get; set; }
    }
}
