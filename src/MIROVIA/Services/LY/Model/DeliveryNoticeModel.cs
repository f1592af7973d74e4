using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class DeliveryNoticeModel
    {

        public string Address { get; set; }
        public DateTime? BegEndDate { get; set; }
        public decimal? CBM { get; set; }
        public string COD { get; set; }
        public string CTN { get; set; }
        public string CheckInCTN { get; set; }
        public string CheckOutCTN { get; set; }
        public string Company { get; set; }
        public string Consignee { get; set; }
        public string ContainerNO { get; set; }
        public long? CreaterId { get; set; }
        public string Customer { get; set; }
        public string DONO { get; set; }
        public DateTime? Date { get; set; }
        public int? DateType { get; set; }
        public string FormNO { get; set; }
        public long? Id { get; set; }
        public string JOBNO { get; set; }
        public string Keywords { get; set; }
        public string MarkNo { get; set; }
        public long? ModifierId { get; set; }
        public string Phone { get; set; }
        public string PostCode { get; set; }
        public string ShelfNO { get; set; }
        public int? State { get; set; }
        public int? Status { get; set; }
        public string Token { get; set; }
        public string WeightA { get; set; }
        public string platform { get; set; }
    }
}
