/*
 * Represents one warehouse on top of BaseModel: Number, Name and EName, remark, ForbidStatus,
 * CreateDate, the NCompany code and name, a Seq number, and company, customer and staff ids.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 仓库
    /// </summary>
    public class WarehouseModel : BaseModel
    {
        public long? Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string EName { get; set; }
        public string Remark { get; set; }
        public string ForbidStatus { get; set; }
        /// <summary>
        /// CreateDate is a string, not a DateTime, so no date format is checked here.
        /// </summary>
        public string CreateDate { get; set; }
        public string NCompany { get; set; }
        public string NCompanyName { get; set; }
        public int? Seq { get; set; }
        public long? CompanyId { get; set; }
        public long? CustomerId { get; set; }
        public long? StaffId { get; set; }
    }
}
