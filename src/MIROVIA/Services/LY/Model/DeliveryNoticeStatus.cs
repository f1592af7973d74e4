/*
 * Defines six status strings as constants, and each value equals its own name. Comparing against
 * them with == is an ordinal, case-sensitive match.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送通知状态
    /// </summary>
    public static class DeliveryNoticeStatus
    {
        public const string Incoming = "Incoming";
        public const string CheckIn = "CheckIn";
        public const string CheckOut = "CheckOut";
        public const string Outgoing = "Outgoing";
        public const string OutForDelivery = "OutForDelivery";
        public const string Delivered = "Delivered";
    }
}
