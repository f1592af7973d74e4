/*
 * Names the kinds of source document for a write-off as string constants.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 核销来源单据类型
    /// </summary>
    public static class WriteOffSrcType
    {
        /// <summary>
        /// Each value is the constant's own name as text.
        /// </summary>
        public const string WayBill = "WayBill";
        public const string Receivable = "Receivable";
        public const string Payment = "Payment";
    }
}
