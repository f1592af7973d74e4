namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 邮编州属
    /// </summary>
    public class PostcodeStateModel
    {
        public string PostCode { get; set; }
        /// <summary>
        /// 州名
        /// </summary>
        public string StateName { get; set; }
        /// <summary>
        /// 邮编起
        /// </summary>
        public string PostcodeStart { get; set; }
        /// <summary>
        /// 邮编止
        /// </summary>
        public string PostcodeEnd { get; set; }
    }
}
