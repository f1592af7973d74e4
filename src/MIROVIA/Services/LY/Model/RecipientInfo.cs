/*
 * Holds a recipient's Number, Name, Tel and Address, each a plain string with no validation here.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 收件人信息
    /// </summary>
    public class RecipientInfo
    {
        public string Number { get; set; }
        public string Name { get; set; }
        public string Tel { get; set; }
        public string Address { get; set; }
    }
}
