/*
 * Gives the Chinese text values of the delivery order status column FSTATUS as constants, so code
 * writes and compares exactly these strings; the list runs from awaiting warehouse entry to
 * signed, self-picked-up and abnormal.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送单状态（T_SAL_DELIVER.FSTATUS）
    /// </summary>
    public static class DeliveryStatus
    {
        public const string Prediction = "待入仓";
        public const string Warehouse = "已入仓";
        public const string Uninstalled = "已卸载";
        public const string Deliverable = "可派送";
        public const string RouteArranged = "已安排路线";
        public const string DriverArranged = "已安排司机";
        public const string Delivery = "派送中";
        public const string SignFor = "已签收";
        public const string SelfPickUped = "已自提";
        public const string Abnormal = "异常件";
    }
}
