/*
 * Plain property bag for signing for waybills, carrying identifiers, customer, remarks, status and
 * image URIs, with no logic of its own.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单签收
    /// </summary>
    public class V_WayBillModel_SignFor
    {
        public long? Id { get; set; }
        /// <summary>
        /// Held as a plain string next to the nullable long Id.
        /// </summary>
        public string Ids { get; set; }
        public string Number { get; set; }
        public string Marks { get; set; }
        public string InsideNO { get; set; }
        public long? CustomerId { get; set; }
        public string SignRemarks { get; set; }
        public string Status { get; set; }
        public List<string> ImageUri { get; set; }
    }
}
