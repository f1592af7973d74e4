using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单清关公司
    /// </summary>
    public class CustomsClearanceModel
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// 公司注册号
        /// </summary>
        public string UEN { get; set; }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
    }
}
