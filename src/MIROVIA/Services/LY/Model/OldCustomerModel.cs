using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 老客户
    /// </summary>
    public class OldCustomerModel
    {
        public string Email { get; set; }
        public long? Id { get; set; }
        public string Number { get; set; }
        public decimal? Balance { get; set; }
        public string UserType { get; set; }
        public string Reference { get; set; }
        public DateTime? CreatDate { get; set; }
    }
}
