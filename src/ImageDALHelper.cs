/*
 * Renders text as a PNG image one character at a time, using a fixed width table per character
 * instead of font measurement. GetLength sums that table over the whole string to size the bitmap.
 * SaveImageByStr walks the same table to place each character, so the two tables must keep
 * identical widths. The file is written under the web application's ~/Image/imageTemp folder,
 * which needs a current HTTP request.
 */
using System.Drawing;
using System.Web;
using System.IO;

namespace MIROVIA.Services.LY.DAL
{
    public class ImageDALHelper
    {
        #region 获取字符串的长度 GetLength
        /// <summary>
        /// 获取字符串的长度
        /// </summary>
        /// <param name="text">string</param>
        /// <returns>字符串的长度</returns>
        private static int GetLength(string text)
        {
            // The widths match the steps SaveImageByStr advances by. For example, "Ab1" gives 38 +
            // 29 + 29 = 96, and an empty string gives 0.
            int len = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Digits and lowercase letters share one width.
                if (c >= '0' && c <= '9' || c >= 'a' && c <= 'z')
                {
                    len += 29;
                }
                else
                {
                    switch (c)
                    {
                        case 'A':
                        case 'B':
                        case 'C':
                        case 'D':
                        case 'E':
                        case 'F':
                        case 'G':
                        case 'H':
                        case 'K':
                        case 'L':
                        case 'N':
                        case 'O':
                        case 'P':
                        case 'Q':
                        case 'R':
                        case 'S':
                        case 'T':
                        case 'U':
                        case 'V':
                        case 'X':
                        case 'Y':
                        case 'Z':
                            len += 38;
                            break;
                        case 'I':
                        case 'J':
                            len += 22;
                            break;
                        case 'M':
                        case 'W':
                            len += 50;
                            break;
                        default:
                            // A space or punctuation takes a digit's width, a full-width (e.g.
                            // Chinese) character the 40-point em.
                            len += c > 255 ? 54 : 29;
                            break;
                    }
                }
            }
            return len;
        }
        #endregion
        /// <summary>
        /// 字符转换成图片 SaveImageByStr
        /// </summary>
        /// <param name="text">文本</param>
        /// <param name="fileName">保存图片名（不加后缀）</param>
        /// <param name="fontFamilyName">字体 宋体</param>
        /// <returns>返回图片路径</returns>
        public static string SaveImageByStr(string text, string fileName, string fontFamilyName)
        {
            // The bitmap is 20 wider than the estimated text and 60 high, so "Ab1" gives 116 by
            // 60. Empty text gives a blank 20 by 60 image.
            using (Bitmap bitmap = new Bitmap(GetLength(text) + 20, 60))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
            //设置整个图片的背景色
            g.Clear(System.Drawing.ColorTranslator.FromHtml("#FFF"));
            int len = 0;
            for (int i = 0; i < text.Length; i++)
            {
                // The first character starts at x 0. Each later one is placed after the width of
                // the character before it, so the last one ends at GetLength(text).
                Point font1Pot = new Point(0 + len, 0);
                if (i > 0)
                {
                    char c = text[i - 1];
                    if (c >= '0' && c <= '9' || c >= 'a' && c <= 'z')
                    {
                        len += 29;
                    }
                    else
                    {
                        // This table repeats GetLength's. If the two differ, the text is clipped
                        // or leaves a gap at the right edge.
                        switch (c)
                        {
                            case 'A':
                            case 'B':
                            case 'C':
                            case 'D':
                            case 'E':
                            case 'F':
                            case 'G':
                            case 'H':
                            case 'K':
                            case 'L':
                            case 'N':
                            case 'O':
                            case 'P':
                            case 'Q':
                            case 'R':
                            case 'S':
                            case 'T':
                            case 'U':
                            case 'V':
                            case 'X':
                            case 'Y':
                            case 'Z':
                                len += 38;
                                break;
                            case 'I':
                            case 'J':
                                len += 22;
                                break;
                            case 'M':
                            case 'W':
                                len += 50;
                                break;
                            default:
                                len += c > 255 ? 54 : 29;
                                break;
                        }
                    }
                    font1Pot = new Point(0 + len, 0);
                }
                // Each character is drawn in black, bold, at 40 points in the given font, along
                // the top edge.
                g.DrawString(text[i].ToString(),
                   new System.Drawing.Font(fontFamilyName, 40, System.Drawing.FontStyle.Bold),

                   new System.Drawing.SolidBrush(System.Drawing.Color.Black),
                   font1Pot);
            }


            //将图片生成了文件
            var dir = System.Web.HttpContext.Current.Server.MapPath("~/Image/") + "imageTemp";
            // The folder is created on first use. Its path comes from the current request's
            // MapPath, which needs HttpContext.Current to be set.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // A .png suffix is added to the name, and the full physical path is returned.
            var t = dir + "/" + fileName + ".png";

            bitmap.Save(t, System.Drawing.Imaging.ImageFormat.Png);
            return t;
            }
        }
    }
}
