using System;
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 基础资料（T_BD_SUPPORTINFO）
    /// </summary>
    public class SupportInfoModel : BaseModel
    {
        public long? Id { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string TYPE { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 基础资料类型编码
        /// </summary>
        public string SupporInfoTypeNumber { get; set; }
        /// <summary>
        /// 禁用状态
        /// </summary>
        public string ForbidStatus { get; set; }
        public string Code { get; set; }
        public string SupportInfoName { get; set; }
        /// <summary>
        /// 是否默认（1是）
        /// </summary>
        public string IsDefault { get; set; }
        /// <summary>
        /// 适用公司ID（逗号分隔）
        /// </summary>
        public string CompanyId { get; set; }
        /// 辅助资料类型ID
        /// </summary>
        public long? SupportInfoTypeId { get; set; }

        /// <summary>
        /// 英文名称
        /// </summary>
        public string EName { get; set; }
        /// <summary>
        /// 生效时间
        /// </summary>
        public DateTime? StartTime { get; set; }
        /// <summary>
        /// 失效时间
        /// </summary>
        public DateTime? EndTime { get; set; }
        /// <summary>
        /// 确认替换已生效的方案
        /// </summary>
        public bool? ConfirmReplace { get; set; }
    }
}
