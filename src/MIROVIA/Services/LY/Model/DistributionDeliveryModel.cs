/*
 * Row for assigning delivery orders to delivery companies: order number, date, marks, recipient
 * address and phone, carton count, status, and the chosen company, port and shipping channel as
 * id-name pairs; inherits BaseModel.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送公司分配
    /// </summary>
    public class DistributionDeliveryModel : BaseModel
    {
        public long? Id { get; set; }
        public string DONO { get; set; }
        public string Date { get; set; }
        public string MarkNo { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Consignee { get; set; }
        public string Phone { get; set; }
        public int? CTN { get; set; }
        public string Status { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// Kept as a string rather than a bool, so callers test its text.
        /// </summary>
        public string IsDistribution { get; set; }
        public long? DeliveryCompanyId { get; set; }
        public string DeliveryCompanyName { get; set; }
        public long? PortId { get; set; }
        public string PortName { get; set; }
        public long? ShippingChannelId { get; set; }
        public string ShippingChannelName { get; set; }
    }
}
