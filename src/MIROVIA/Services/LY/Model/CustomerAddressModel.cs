namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户收货地址
    /// </summary>
    public class CustomerAddressModel
    {
        public string Address { get; set; }
        public string Area { get; set; }
        public string City { get; set; }
        public string Contact { get; set; }
        public long? CountryId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string Email { get; set; }
        public long? Id { get; set; }
        public string IsDefault { get; set; }
        public string Number { get; set; }
        public string Phone { get; set; }
        public string PostCode { get; set; }
        public string ReceveCompany { get; set; }
        public long? SELFPICKUPPOINTID { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
        public string Tag { get; set; }
        public string Ticket { get; set; }
        public string type { get; set; }
    }
}
