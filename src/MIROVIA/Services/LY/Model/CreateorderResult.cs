/*
 * Holds an order-creation reply: nullable success flag, message text and returned order
 * identifiers.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 下单接口返回结果
    /// </summary>
    public class CreateorderResult
    {
        public string cnmessage { get; set; }
        public CreateorderData data { get; set; }
        public int? success { get; set; }
    }
}
