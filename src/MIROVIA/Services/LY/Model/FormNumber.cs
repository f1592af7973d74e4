/*
 * Supplies the form identifiers that a keyword search can be scoped to; each constant's value
 * equals its own name.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 关键字查询所属的单据编号
    /// </summary>
    public static class FormNumber
    {
        /// <summary>
        /// This is a set of string constants rather than an enum, so nothing in this class stops a
        /// caller from passing some other string.
        /// </summary>
        public const string QueryContainer = "QueryContainer";
        public const string QueryCustomer = "QueryCustomer";
        public const string QueryDFK = "QueryDFK";
        public const string QueryExpress = "QueryExpress";
        public const string QueryPriceList = "QueryPriceList";
        public const string QueryReceivable = "QueryReceivable";
        public const string QueryShippingMarks = "QueryShippingMarks";
        public const string QueryStaff = "QueryStaff";
        public const string QueryWayBill = "QueryWayBill";
    }
}
