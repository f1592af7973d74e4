using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单追加快递
    /// </summary>
    public class AdditionalPackageModel
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// 追加的快递单号（换行分隔）
        /// </summary>
        public string BatchExpressNO { get; set; }
        /// <summary>
        /// 待入库快递单号（换行分隔）
        /// </summary>
        public string WaitInstockExpresses { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerID { get; set; }
        /// <summary>
        /// 访问令牌
        /// </summary>
        public string Token { get; set; }
    }
}
