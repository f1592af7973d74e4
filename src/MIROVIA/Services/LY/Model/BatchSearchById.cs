using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 按运单ID和快递单号查询
    /// </summary>
    public class BatchSearchById
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNO { get; set; }
    }
}
