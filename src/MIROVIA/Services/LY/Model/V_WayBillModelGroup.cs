using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// KOL 地址、城市分组
    /// </summary>
    public class V_WayBillModelGroup : BaseModel
    {
        public string City { get; set; }
        public long? CustomerId { get; set; }
        public string EndDate { get; set; }
        public string GoodsNatureIds { get; set; }
        public string Addr { get; set; }
        public string Address { get; set; }
        public string Area { get; set; }
        public string Contact { get; set; }
        public long? CountryId { get; set; }
        public string CountryName { get; set; }
        public string CountryNameEn { get; set; }
        public string CountryNumber { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? Id { get; set; }
        public string KOLName { get; set; }
        public string LineFeature { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public long? PortId { get; set; }
        public string PostCode { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelName { get; set; }
        public int? State { get; set; }
        public string Tel { get; set; }
        public string TimeLiness { get; set; }
    }
}
