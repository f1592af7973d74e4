using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 员工
    /// </summary>
    public class StaffModel : BaseModel
    {
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 司机证件图片
        /// </summary>
        public List<DriverImage> DriverImages { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// 所属公司（逗号分隔）
        /// </summary>
        public string NCompany { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 岗位
        /// </summary>
        public List<StaffPostModel> Post { get; set; }
        /// <summary>
        /// 岗位代码
        /// </summary>
        public string PostNumber { get; set; }
        /// <summary>
        /// 登录密码（MD5）
        /// </summary>
        public string Pwd { get; set; }
        /// <summary>
        /// 微信号
        /// </summary>
        public string WeiXinNo { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 年龄
        /// </summary>
        public string Age { get; set; }
        /// <summary>
        /// 代码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 投诉事项
        /// </summary>
        public string ComplaintMatters { get; set; }
        /// <summary>
        /// 国家
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string CreaterName { get; set; }
        /// <summary>
        /// 登录错误次数
        /// </summary>
        public int? ErrorCount { get; set; }
        /// <summary>
        /// 差错事项
        /// </summary>
        public string ErrorMatters { get; set; }
        /// <summary>
        /// 禁用状态
        /// </summary>
        public int? ForbidStatus { get; set; }
        /// <summary>
        /// 禁用日期
        /// </summary>
        public DateTime? Forbiddate { get; set; }
        /// <summary>
        /// 禁用人
        /// </summary>
        public string ForbidderName { get; set; }
        /// <summary>
        /// 是否锁定
        /// </summary>
        public string IsLock { get; set; }
        /// <summary>
        /// 最后登录日期
        /// </summary>
        public DateTime? LastLoginDate { get; set; }
        /// <summary>
        /// 登录方式
        /// </summary>
        public int? LoginType { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string ModiferName { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime? ModifyDate { get; set; }
        /// <summary>
        /// 岗位ID
        /// </summary>
        public long? PostId { get; set; }
        /// <summary>
        /// 岗位名称
        /// </summary>
        public string PostName { get; set; }
        /// <summary>
        /// 地区
        /// </summary>
        public string Region { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 顺序
        /// </summary>
        public string Seq { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public string Stock { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
    }
}
