using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 打印请款单
    /// </summary>
    public class PrintRequestPayment
    {
        /// <summary>
        /// FEEID
        /// </summary>
        public long? FEEID { get; set; }
        /// <summary>
        /// FID
        /// </summary>
        public long? FID { get; set; }
        /// <summary>
        /// FMODE
        /// </summary>
        public string FMODE { get; set; }
        /// <summary>
        /// FNUMBER
        /// </summary>
        public string FNUMBER { get; set; }
        /// <summary>
        /// FPAYMENTREQUESTID
        /// </summary>
        public long? FPAYMENTREQUESTID { get; set; }
        /// <summary>
        /// pContainerFee
        /// </summary>
        public List<PContainerFee> pContainerFee { get; set; }
        /// <summary>
        /// FCREATEDATE
        /// </summary>
        public string FCREATEDATE { get; set; }

        /// <summary>
        /// FREMAKE
        /// </summary>
        public string FREMAKE { get; set; }

        /// <summary>
        /// SERVIECEREMARKS
        /// </summary>
        public string SERVIECEREMARKS { get; set; }

        /// <summary>
        /// STAFFName
        /// </summary>
        public string STAFFName { get; set; }
    }
}
