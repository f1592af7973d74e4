using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户收货地址视图
    /// </summary>
    public class V_CustomerAddressModel : BaseModel
    {
        public string Contact { get; set; }
        public long? CustomerId { get; set; }
        public string Tag { get; set; }
        public string Address { get; set; }
        public string Area { get; set; }
        public string City { get; set; }
        public long? CountryId { get; set; }
        public string CountryName { get; set; }
        public string CountryNameEn { get; set; }
        public string CountryNumber { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string Email { get; set; }
        public string FSHIPPINGIDS { get; set; }
        public long? Id { get; set; }
        public string IsDefault { get; set; }
        public string Phone { get; set; }
        public string PostCode { get; set; }
        public string ReceveCompany { get; set; }
        public long? SELFPICKUPPOINTID { get; set; }
        public string STREET { get; set; }
        public string ShipToArea { get; set; }
        public int? State { get; set; }
        public int? TYPE { get; set; }
    }
}
