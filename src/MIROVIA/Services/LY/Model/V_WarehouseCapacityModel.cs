using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 推荐上架区域（客户唛头所在区域）
    /// </summary>
    public class V_WarehouseCapacityModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 区域编码
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Mark { get; set; }
    }
}
