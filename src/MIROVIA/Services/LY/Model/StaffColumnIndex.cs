/*
 * Records, for a staff ID and table number, a column index kept as a string.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 业务员栏目位置
    /// </summary>
    public class StaffColumnIndex
    {
        public long? StaffId { get; set; }
        public string ColumnIndex { get; set; }
        public string TableNumber { get; set; }
    }
}
