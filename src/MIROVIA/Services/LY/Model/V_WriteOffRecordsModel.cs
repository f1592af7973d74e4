using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 核销记录（视图）
    /// </summary>
    public class V_WriteOffRecordsModel : BaseModel
    {
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// IsReceipt
        /// </summary>
        public string IsReceipt { get; set; }
        /// <summary>
        /// SrcId
        /// </summary>
        public long? SrcId { get; set; }
        /// <summary>
        /// WayBillNumber
        /// </summary>
        public string WayBillNumber { get; set; }
        /// <summary>
        /// WriteOffAmount
        /// </summary>
        public decimal? WriteOffAmount { get; set; }
    }
}
