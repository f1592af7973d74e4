using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ImportDeliveryNoticeModel
    {

        public string Address { get; set; }
        public decimal? CBM { get; set; }
        public string COD { get; set; }
        public string CTN { get; set; }
        public string Consignee { get; set; }
        public string ContainerNO { get; set; }
        public string DONO { get; set; }
        public DateTime? Date { get; set; }
        public string ErrorMessage { get; set; }
        public long? Id { get; set; }
        public string JOBNO { get; set; }
        public string MarkNo { get; set; }
        public string Phone { get; set; }
        public string PostCode { get; set; }
        public int? Status { get; set; }
        public string WeightA { get; set; }
    }
}
