using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户服务记录
    /// </summary>
    public class ServiceModel : BaseModel
    {
        public string Address { get; set; }
        public string Appoinment { get; set; }
        public long? CallerId { get; set; }
        public string CompanyName { get; set; }
        public long? CreaterId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerName { get; set; }
        public decimal? ESTVolume { get; set; }
        public string ExchangeService { get; set; }
        public string GoodsName { get; set; }
        public long? Id { get; set; }
        public string IsYunDa { get; set; }
        public string Marks { get; set; }
        public long? ModifierID { get; set; }
        public string OpenAccount { get; set; }
        public string Remark { get; set; }
        public string ShippingService { get; set; }
        public string Tel { get; set; }
        public string Term { get; set; }
        public long? TransportId { get; set; }
        public string WalkInDate { get; set; }
        public List<DateStatusModel> dateStatusCollection { get; set; }
        public string CallerName { get; set; }
        public string Consignees { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? CreateId { get; set; }
        public string Reason { get; set; }
        public string StatusRemark { get; set; }
        public string TransportEName { get; set; }
        public string TransportName { get; set; }
    }
}
