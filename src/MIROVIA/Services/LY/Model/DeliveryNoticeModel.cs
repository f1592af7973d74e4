/*
 * Extends BaseModel with the fields of a delivery notice: identifiers, address parts, carton
 * counts, weights and dates. Most of these are strings. Date, DeliveryDate and JobReceivedDate are
 * strings too, so no date parsing happens here.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送通知
    /// </summary>
    public class DeliveryNoticeModel : BaseModel
    {
        public long? Id { get; set; }
        public string Date { get; set; }
        public string ContainerNO { get; set; }
        public string MarkNo { get; set; }
        public string JOBNO { get; set; }
        public string DONO { get; set; }
        /// <summary>
        /// List form of DONO; nothing keeps the two in step.
        /// </summary>
        public List<string> DONOS { get; set; }
        public string Customer { get; set; }
        public string Company { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Consignee { get; set; }
        public string Phone { get; set; }
        public decimal? COD { get; set; }
        public decimal? WeightA { get; set; }
        public int? CTN { get; set; }
        public decimal? CBM { get; set; }
        /// <summary>
        /// CheckInCTN and CheckOutCTN are separate from CTN, and nothing here checks them against
        /// it.
        /// </summary>
        public int? CheckInCTN { get; set; }
        public int? CheckOutCTN { get; set; }
        public string ShelfNO { get; set; }
        /// <summary>
        /// A free string; nothing here restricts it to the DeliveryNoticeStatus constants.
        /// </summary>
        public string Status { get; set; }
        public string Remarks { get; set; }
        public string DateType { get; set; }
        public long? DeliveryCompanyId { get; set; }
        public string DeliveryCompanyName { get; set; }
        public string DeliveryDate { get; set; }
        public string JobReceivedDate { get; set; }
        public string Token { get; set; }
        public string platform { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
    }
}
