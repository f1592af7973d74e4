/*
 * Describes a port with its number, names, remarks, sort order, creation date and forbid flag.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 港口
    /// </summary>
    public class PortInfoModel
    {
        public long? Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public string EnName { get; set; }
        public string PortName { get; set; }
        public string Remarks { get; set; }
        public int? Seq { get; set; }
        public string CreateDate { get; set; }
        /// <summary>
        /// Holds several ids as strings, beside the single numeric Id.
        /// </summary>
        public List<string> IdList { get; set; }
        /// <summary>
        /// A nullable int; no meaning for its values is defined here.
        /// </summary>
        public int? ForbidStatus { get; set; }
    }
}
