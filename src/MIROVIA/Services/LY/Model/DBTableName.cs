/*
 * Maps C# names to database table-name strings as compile-time constants. Because they are const,
 * their values are copied into each calling assembly at build time, so changing one means
 * rebuilding every assembly that uses it.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 操作日志记录的表名
    /// </summary>
    public static class DBTableName
    {
        public const string AirPriceList = "T_SAL_AIRPRICELIST";
        public const string AirShippingPriceList = "T_BD_AIRCOSTPRICELIST";
        public const string CabinetWaybill = "T_SAL_CABINETWAYBILL";
        public const string Container = "T_SAL_CONTAINER";
        public const string Customer = "T_BD_CUSTOMER";
        public const string CustomerCredit = "T_BD_CUSTOMERCREDIT";
        public const string Deliver = "T_SAL_DELIVER";
        public const string DeliveryExpress = "T_SAL_DELIVERYEXPRESS";
        /// <summary>
        /// A separate table name from DeliveryExpress; the two are not interchangeable.
        /// </summary>
        public const string DeliveryExpress_V = "T_SAL_DELIVERYEXPRESS_V";
        public const string DeliveryNotice = "T_SAL_DELIVERYNOTICE";
        /// <summary>
        /// The constant name drops the deliver prefix that the table name carries.
        /// </summary>
        public const string Line = "T_SAL_DELIVER_LINE";
        public const string LiveData = "T_SAL_LIVEDATA";
        public const string MarinePriceList = "T_SAL_MARINEPRICELIST";
        public const string MarineShippingPriceList = "T_BD_MARINECOSTPRICELIST";
        public const string PushMessage = "T_BD_PUSHMESSAGE";
        public const string RECEIVABLE = "T_AR_RECEIVABLE";
        public const string Receipt = "T_AR_RECEIPT";
        public const string ReceiptDelivery = "T_AR_RECEIPT_DELIVERY";
        public const string Staff = "T_BD_STAFF";
        public const string WAYBILL = "T_SAL_WAYBILL";
        public const string WAYBILL_G = "T_SAL_WAYBILL_G";
        public const string Warehouse = "T_BD_WAREHOUSE";
        /// <summary>
        /// The same table whose FCUSTOMERTYPE column is described alongside the CustomerType
        /// constants.
        /// </summary>
        public const string WaybillCost = "T_SAL_WAYBILL_FEE";
    }
}
