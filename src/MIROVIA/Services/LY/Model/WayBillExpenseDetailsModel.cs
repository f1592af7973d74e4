namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单费用明细
    /// </summary>
    public class WayBillExpenseDetailsModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
