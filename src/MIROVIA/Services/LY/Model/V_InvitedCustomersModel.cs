using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 被邀请的客户
    /// </summary>
    public class V_InvitedCustomersModel : BaseModel
    {
        public string ids { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string FImageUrl { get; set; }
        public long? Id { get; set; }
    }
}
