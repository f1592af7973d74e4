/*
 * Links an image string and an attachment Type to a waybill ID, with creator and modifier IDs;
 * every field is optional.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 签收照片
    /// </summary>
    public class SignForModel
    {
        public long? WayBillId { get; set; }
        public string Imageuri { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        /// <summary>
        /// 类型

        /// <summary>
        /// 附件类型
        /// </summary>
        public string Type { get; set; }
    }
}
