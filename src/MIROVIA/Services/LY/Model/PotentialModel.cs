using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 潜在客户
    /// </summary>
    public class PotentialModel : BaseModel
    {
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 预约时间
        /// </summary>
        public string Appoinment { get; set; }
        /// <summary>
        /// 来访人ID
        /// </summary>
        public long? CallerId { get; set; }
        /// <summary>
        /// 来访人
        /// </summary>
        public string CallerName { get; set; }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 预计货量
        /// </summary>
        public decimal? ESTVolume { get; set; }
        /// <summary>
        /// 审核状态
        /// </summary>
        public string ExamineStatus { get; set; }
        /// <summary>
        /// 换汇服务
        /// </summary>
        public string ExchangeService { get; set; }
        /// <summary>
        /// 货物名称
        /// </summary>
        public string GoodsName { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string IC { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 是否韵达
        /// </summary>
        public string IsYunDa { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierID { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 公司营业执照
        /// </summary>
        public string SSM { get; set; }
        /// <summary>
        /// 运输服务
        /// </summary>
        public string ShippingService { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// 账期
        /// </summary>
        public string Term { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? TransportId { get; set; }
        /// <summary>
        /// 跟进状态
        /// </summary>
        public List<DateStatusModel> dateStatusCollection { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 状态日期
        /// </summary>
        public DateTime? StatusDate { get; set; }
        /// <summary>
        /// 状态备注
        /// </summary>
        public string StatusRemark { get; set; }
        /// <summary>
        /// 运输方式英文名
        /// </summary>
        public string TransportEName { get; set; }
        /// <summary>
        /// 运输方式
        /// </summary>
        public string TransportName { get; set; }
    }
}
