using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 被邀请的客户
    /// </summary>
    public class V_InvitedCustomersModel : BaseModel
    {
        public string ids { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CustomerNumber { get; set; }
        public string FImageUrl { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
    }
}
