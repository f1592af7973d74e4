using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 接口响应报文：{"success":true,"error":[],"data":{}}
    /// </summary>
    public class WstResponse<T>
    {
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success { get; set; }
        /// <summary>
        /// 错误信息
        /// </summary>
        public List<string> Error { get; set; } = new List<string>();
        /// <summary>
        /// 数据
        /// </summary>
        public T Data { get; set; }
    }
}
