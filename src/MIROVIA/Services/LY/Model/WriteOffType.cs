/*
 * Lists the write-off methods as Chinese text constants.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 核销方式
    /// </summary>
    public static class WriteOffType
    {
        /// <summary>
        /// These are const values, so they are compiled into callers, and changing the text
        /// requires rebuilding those callers.
        /// </summary>
        public const string Balance = "余额核销";
        public const string OnlineBalance = "在线余额核销";
        public const string PaymentReceiptBalance = "付款收款余额核销";
        public const string ReceiptBalance = "收款余额核销";
        public const string ReceivableReceiptBalance = "应收收款余额核销";
    }
}
