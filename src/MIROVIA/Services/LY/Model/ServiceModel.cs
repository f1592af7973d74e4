using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户服务记录
    /// </summary>
    public class ServiceModel : BaseModel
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
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 预计货量
        /// </summary>
        public decimal? ESTVolume { get; set; }
        /// <summary>
        /// 换汇服务
        /// </summary>
        public string ExchangeService { get; set; }
        /// <summary>
        /// 货物名称
        /// </summary>
        public string GoodsName { get; set; }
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
        /// 是否开户
        /// </summary>
        public string OpenAccount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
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
        /// 到访日期
        /// </summary>
        public string WalkInDate { get; set; }
        /// <summary>
        /// 跟进状态
        /// </summary>
        public List<DateStatusModel> dateStatusCollection { get; set; }
        /// <summary>
        /// 来访人
        /// </summary>
        public string CallerName { get; set; }
        /// <summary>
        /// 收件人
        /// </summary>
        public string Consignees { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreateId { get; set; }
        /// <summary>
        /// 原因
        /// </summary>
        public string Reason { get; set; }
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
