using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// FlashExpress 接口返回
    /// </summary>
    public class ApiResponse<T>
    {
        /// <summary>
        /// 返回码，1为成功
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public T data { get; set; }
    }
}
