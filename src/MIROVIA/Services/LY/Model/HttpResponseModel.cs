namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 接口返回结果
    /// </summary>
    public class HttpResponseModel
    {
        /// <summary>
        /// 结果码：1成功 0失败（见 HttpResponseCode）
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public object data { get; set; }
        /// <summary>
        /// 数据条数
        /// </summary>
        public int count { get; set; }
    }
}
