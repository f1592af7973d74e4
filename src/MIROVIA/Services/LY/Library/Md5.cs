using System.Security.Cryptography;
using System.Text;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// MD5 摘要（十六进制）：长度 32 取全部，16 取中间 16 位
    /// </summary>
    public static class Md5
    {
        public static string md5(string str, int code)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(str)))
                    sb.Append(b.ToString("X2"));
                return code == 16 ? sb.ToString(8, 16) : sb.ToString();
            }
        }
    }
}
