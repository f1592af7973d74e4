namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工所属公司信息
    /// </summary>
    public class StaffCompanyInfoModel
    {
        public string DomainName { get; set; }
        public string NCompany { get; set; }
        public string PostName { get; set; }
        public string SalerName { get; set; }
        public string Website { get; set; }
        public string Code { get; set; }
        public string CompanyName { get; set; }
        public long? Id { get; set; }
        public long? SalerId { get; set; }
    }
}
