/*
 * Holds one row of an imported delivery notice with every field kept as text, plus Status and
 * ErrorMessage fields for reporting on that row.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送通知导入行
    /// </summary>
    public class ImportDeliveryNoticeModel
    {
        public long? Id { get; set; }
        /// <summary>
        /// Date, WeightA, CTN, CBM and COD are strings, so whoever reads them must parse and
        /// validate them; no conversion happens in this class.
        /// </summary>
        public string Date { get; set; }
        public string ContainerNO { get; set; }
        public string MarkNo { get; set; }
        public string JOBNO { get; set; }
        public string DONO { get; set; }
        public string Address { get; set; }
        public string PostCode { get; set; }
        public string Consignee { get; set; }
        public string Phone { get; set; }
        public string WeightA { get; set; }
        public string CTN { get; set; }
        public string CBM { get; set; }
        public string COD { get; set; }
        public string Status { get; set; }
        public string ErrorMessage { get; set; }
    }
}
