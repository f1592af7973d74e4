namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户类型（T_SAL_WAYBILL_FEE.FCUSTOMERTYPE）与客户附件类型（T_BD_FILE.Type）
    /// </summary>
    public static class CustomerType
    {
        /// <summary>
        /// 客户
        /// </summary>
        public const string customer = "customer";
        /// <summary>
        /// 客户档案附件
        /// </summary>
        public const string CustFile = "CustFile";
    }
}
