using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 渠道供应商
    /// </summary>
    public class ChannelSupplier : BaseModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 供应商代码
        /// </summary>
        public string SupplierCode { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// 禁用状态
        /// </summary>
        public string ForbidStatus { get; set; }
        /// <summary>
        /// ChannelName
        /// </summary>
        public string ChannelName { get; set; }
    }
}
