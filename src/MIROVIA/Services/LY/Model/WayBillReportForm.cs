/*
 * A waybill report row that adds customer, marks, storage and loading fields to the fields
 * BaseModel already supplies.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单报表
    /// </summary>
    public class WayBillReportForm : BaseModel
    {
        public string CabinetTypeName { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 内部单号
        /// </summary>
        public string InsideNO { get; set; }
        public string Marks { get; set; }
        /// <summary>
        /// 销售员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// StorageCharges is a string rather than a decimal, so any amount arrives as text.
        /// </summary>
        public string StorageCharges { get; set; }
        /// <summary>
        /// Both dates are nullable, and null means no value was given.
        /// </summary>
        public DateTime? LoadingDate { get; set; }
        public DateTime? StorageDate { get; set; }
    }
}
