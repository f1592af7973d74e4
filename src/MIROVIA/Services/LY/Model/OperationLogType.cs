/*
 * Defines the fixed text labels for kinds of logged operations. Each one is a const, so its value
 * is compiled into every caller, and callers in other assemblies see a changed label only after
 * they are rebuilt.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 操作日志的操作类型
    /// </summary>
    public static class OperationLogType
    {
        public const string AddExpress = "新增快递";
        public const string AddPushMessage = "新增推送消息";
        public const string Additional = "补录";
        public const string Batch = "批量操作";
        public const string CanelOrderPlaced = "取消下单";
        public const string Combine = "合并";
        public const string ContainerWaybillSignFor = "柜子运单签收";
        /// <summary>
        /// Create and Modify are general labels. Express records have their own labels, such as
        /// AddExpress and ModifyExpress.
        /// </summary>
        public const string Create = "新增";
        public const string DelCustomer = "删除客户";
        public const string DelExpress = "删除快递";
        public const string EnteredWarehouse = "入仓";
        public const string ExpressOffShelf = "快递下架";
        public const string FlashExpress = "Flash下单";
        public const string Modify = "修改";
        public const string ModifyExpress = "修改快递";
        public const string ModifyVolum = "修改体积";
        public const string OnShelf = "上架";
        /// <summary>
        /// OrderPlaced and CanelOrderPlaced form a pair: placing an order and cancelling it.
        /// </summary>
        public const string OrderPlaced = "下单";
        public const string OutOfWarehouse = "出仓";
        public const string Picking = "拣货";
        public const string Push = "推送";
        public const string ReceiptPhotograph = "收货拍照";
        public const string RejectExpress = "拒收快递";
        public const string RelateCustomer = "关联客户";
        /// <summary>
        /// This label differs from SaveReceivable, so filtering on one never matches the other.
        /// </summary>
        public const string SaveAndReviewReceivable = "保存并审核应收";
        public const string SavePayment = "保存应付";
        public const string SaveReceivable = "保存应收";
        public const string SuNiao = "速鸟下单";
        public const string membershipCard = "会员卡";
        public const string payment = "付款";
    }
}
