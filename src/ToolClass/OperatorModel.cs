/*
 * Holds one operator's values as string properties plus one bool, with no logic or checks of its
 * own; any rule on these values is kept by the code that fills or reads an instance.
 */
namespace MIROVIA.Services.LY.DAL.ToolClass
{
    public class OperatorModel
    {
        public string s_id { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string yhm用户名 { get; set; }

        /// <summary>
        /// 登录名
        /// </summary>
        public string dlm登录名 { get; set; }
        public string bmid部门id { get; set; }
        public string bmm部门名 { get; set; }
        public string jsid角色id { get; set; }
        public string jsm角色名 { get; set; }
        public string mm密码 { get; set; }
        public string dzyx电子邮箱 { get; set; }
        public string yddh移动电话 { get; set; }
        public string pj票据 { get; set; }
        public string yddpj移动端票据 { get; set; }
        /// <summary>
        /// This is a non-nullable bool, so it reads false until it is set, while every string
        /// property starts as null.
        /// </summary>
        public bool sfdnd是否电脑端 { get; set; }
        public string ym域名 { get; set; }
    }
}
