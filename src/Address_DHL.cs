/*
 * Holds one address (name, two address lines, city, state, country, postcode and phone) as plain
 * settable strings with no logic.
 */
namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// DHL订单号预报的地址（取件、发件、收件、退件）
    /// </summary>
    class Address_DHL
    {
        public string name { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string country { get; set; }
        public string postCode { get; set; }
        public string phone { get; set; }
    }
}
