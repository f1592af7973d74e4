namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// MD5 摘要（十六进制）：长度 32 取全部，16 取中间 16 位
    /// </summary>
    public static class Md5
    {
        public static string md5(string str, int code)
        {
            string hex = EncryDecryHelper.MD5ToString(str);
            return code == 16 ? hex.Substring(8, 16) : hex;
        }
    }
}
