using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工
    /// </summary>
    public class StaffModel : BaseModel
    {
        public string CompanyName { get; set; }
        public List<DriverImage> DriverImages { get; set; }
        public long? Id { get; set; }
        public long? ModifierId { get; set; }
        public string NCompany { get; set; }
        public string Name { get; set; }
        public List<StaffPostModel> Post { get; set; }
        public string PostNumber { get; set; }
        public string Pwd { get; set; }
        public string WeiXinNo { get; set; }
        public string Address { get; set; }
        public string Age { get; set; }
        public string Code { get; set; }
        public string ComplaintMatters { get; set; }
        public string Country { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreaterName { get; set; }
        public int? ErrorCount { get; set; }
        public string ErrorMatters { get; set; }
        public int? ForbidStatus { get; set; }
        public DateTime? Forbiddate { get; set; }
        public string ForbidderName { get; set; }
        public string IsLock { get; set; }
        public DateTime? LastLoginDate { get; set; }
        public int? LoginType { get; set; }
        public string ModiferName { get; set; }
        public DateTime? ModifyDate { get; set; }
        public long? PostId { get; set; }
        public string PostName { get; set; }
        public string Region { get; set; }
        public string Remarks { get; set; }
        public string Seq { get; set; }
        public string Stock { get; set; }
        public string Tel { get; set; }
    }
}
