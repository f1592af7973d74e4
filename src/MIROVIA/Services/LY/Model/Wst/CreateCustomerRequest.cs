/*
 * Holds the customer-creation request, with names, contact details, identity numbers and a list of
 * addresses; Validate reports missing required fields before it is sent.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 创建客户请求报文
    /// </summary>
    public class CreateCustomerRequest
    {
        /// <summary>
        /// 客户名
        /// </summary>
        public string firstname { get; set; }
        /// <summary>
        /// 客户姓
        /// </summary>
        public string lastname { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string telephone { get; set; }
        /// <summary>
        /// 用户名（客户编码）
        /// </summary>
        public string username { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// These identity-number fields are not checked by Validate and may be left null.
        /// </summary>
        public string army_number { get; set; }
        public string passport_number { get; set; }
        public string brn_number { get; set; }
        public string nric_number { get; set; }
        public string tin_number { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public List<WstAddress> address { get; set; }

        /// <summary>
        /// 推送前校验必填项，返回错误信息（无错误时为空）
        /// </summary>
        public List<string> Validate()
        {
            // Each failed check adds one message, in the order customer code, first name, email;
            // whitespace counts as empty, so username "  " with a null email yields two messages,
            // and an empty list means the request passed.
            List<string> errors = new List<string>();
            if (string.IsNullOrWhiteSpace(username)) errors.Add("客户编码不能为空");
            if (string.IsNullOrWhiteSpace(firstname)) errors.Add("客户名不能为空");
            if (string.IsNullOrWhiteSpace(email)) errors.Add("客户邮箱不能为空");
            return errors;
        }
    }
}
