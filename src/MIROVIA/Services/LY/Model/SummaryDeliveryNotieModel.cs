/*
 * Holds six status counters. Each one is a non-nullable int, so a count that is never set reads as
 * zero.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送通知状态汇总
    /// </summary>
    public class SummaryDeliveryNotieModel
    {
        public int All { get; set; }
        public int Incoming { get; set; }
        public int CheckIn { get; set; }
        public int CheckOut { get; set; }
        public int OutForDelivery { get; set; }
        public int Delivered { get; set; }
    }
}
