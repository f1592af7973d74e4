/*
 * Holds one pick-up status label, meaning awaiting self-pickup.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 自提状态（小程序消息）
    /// </summary>
    public static class PickStatus
    {
        public const string TobePickUp = "待自提";
    }
}
