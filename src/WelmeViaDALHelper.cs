/*
 * Requests mini-program QR codes from the WeChat API, composes a picture from two image files and
 * one such code, and reads sales staff from the database. GenerateQrCode and GetWxQRCode send the
 * same request, with the customer id as scene and pages/index/index as page, after getting an
 * access token from the company's app id and secret. GenerateQrCode returns an Image and
 * GetWxQRCode the raw bytes. PingTu draws the logo and a QR code onto the frame image and saves
 * the result to a file. QueryTeachs reads staff through Dapper and filters them in memory.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using MIROVIA.Services.LY.DAL.ToolDAL;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// Static helpers for the coupon picture, the mini-program QR code and the sales staff list.
    /// The mini-program credentials are looked up for the given company on every QR code call.
    /// </summary>
    public static class WelmeViaDALHelper
    {
        private static int _topMaxHeight = 288;

        public static string PingTu(string loginCompany)
        {
            #region
            //图片操作
            long id = 123;
            string path = @"C:\Users\demo\Desktop\优惠券\框.png";
            // The frame and logo come from fixed file paths, and a missing file makes
            // Image.FromFile throw.
            Image imgPhoto = Image.FromFile(path);
            loginCompany = "";
            string verycode = @"C:\Users\demo\Desktop\优惠券\示例标志.png";

            Image verycodeImage = Image.FromFile(verycode);
            //合并图片
            Image imgBack = GenerateQrCode(id, loginCompany);

            // The frame image itself is the canvas, so every draw below changes imgPhoto in
            // memory.
            Graphics gbg = Graphics.FromImage(imgPhoto);
            gbg.DrawImage(imgPhoto, 0, 0);

            //左边距离
            int left = 115;
            //上边距离
            int top = 97;
            // DrawImage takes x before y, so the logo's corner lands at x 97, y 115, and the logo
            // keeps its own size.
            gbg.DrawImage(verycodeImage, top, left, verycodeImage.Width, verycodeImage.Height);

            int left1 = (3160);
            int top1 = 1260;
            // The QR code is scaled to 350 by 350, with its corner at x 1260, y 3160.
            gbg.DrawImage(imgBack, top1, left1, 350, 350);

            // The composed picture is only written to this file, and the method returns an empty
            // string.
            imgPhoto.Save(@"C:\Users\demo\Desktop\优惠券\mytest.jpg");
            imgPhoto.Dispose();
            imgBack.Dispose();
            verycodeImage.Dispose();
            return "";

            #endregion
        }
        /// <summary>
        /// 查询销售员列表
        /// </summary>
        public static List<CustomerModel> QueryTeachs()
        {
            List< CustomerModel > userList = new List<CustomerModel>() ;
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                string sql = "select Id, CompanyName, Name from V_BD_STAFF WHERE PostNumber='SALES'";
                // Dapper maps the Id, CompanyName and Name columns onto CustomerModel properties
                // of the same names.
                userList = connection.Query<CustomerModel>(sql).ToList();
            }

            // Staff with no company, or with a CompanyName containing a comma, are dropped after
            // the query.
            return userList.Where(p => p.CompanyName != null && !p.CompanyName.Contains(',') ).ToList() ;
        }
        /// <summary>
        /// 生成小程序二维码
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        private static Image GenerateQrCode(long CustomerId, string loginCompany)
        {
            // The credentials are looked up for loginCompany on every call.
            var (wxAppId, wxSecret) = WxHelper.GetWxAppIdByCompany(loginCompany);

            var access_token = WxCode.GetAccessToken(wxAppId, wxSecret);
            string CodeUrl = "https://api.weixin.qq.com/wxa/getwxacodeunlimit?access_token=" + access_token;
            System.Net.HttpWebRequest request = System.Net.WebRequest.Create(CodeUrl) as System.Net.HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            // The body is built by hand. The id is a long, so it needs no JSON escaping. scene
            // carries the customer id and page names the mini-program page to open.
            string data = "{\"scene\":\"" + CustomerId.ToString() + "\",\"page\":\"pages/index/index\"}";
            byte[] maybeBytes = System.Text.Encoding.UTF8.GetBytes(data);
            // ContentLength is the UTF-8 byte count and must be set before the request stream is
            // opened.
            request.ContentLength = maybeBytes.Length;

            System.IO.Stream stream = request.GetRequestStream();
            stream.Write(maybeBytes, 0, maybeBytes.Length);
            stream.Close();

            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
            System.IO.Stream retStream = response.GetResponseStream();
            List<byte> list = new List<byte>();
            // The whole reply is read one byte at a time until -1 marks its end.
            int bt = retStream.ReadByte();
            while (bt != -1)
            {
                list.Add((byte)bt);
                bt = retStream.ReadByte();
            }
            byte[] retBytes = list.ToArray();

            // The stream is left open because GDI+ needs it for the image's lifetime. A reply that
            // is not an image makes FromStream throw ArgumentException.
            System.IO.MemoryStream ms = new System.IO.MemoryStream(retBytes);
            return System.Drawing.Image.FromStream(ms);
        }
        /// <summary>
        /// Sends the same request as GenerateQrCode, but returns the reply bytes as received,
        /// without checking that they form an image.
        /// </summary>
        public static byte[] GetWxQRCode(long CustomerId, string loginCompany)
        {
            var (wxAppId, wxSecret) = WxHelper.GetWxAppIdByCompany(loginCompany);

            var access_token = WxCode.GetAccessToken(wxAppId, wxSecret);
            string CodeUrl = "https://api.weixin.qq.com/wxa/getwxacodeunlimit?access_token=" + access_token;
            System.Net.HttpWebRequest request = System.Net.WebRequest.Create(CodeUrl) as System.Net.HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            string data = "{\"scene\":\"" + CustomerId.ToString() + "\",\"page\":\"pages/index/index\"}";
            byte[] maybeBytes = System.Text.Encoding.UTF8.GetBytes(data);
            request.ContentLength = maybeBytes.Length;

            System.IO.Stream stream = request.GetRequestStream();
            stream.Write(maybeBytes, 0, maybeBytes.Length);
            stream.Close();

            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
            System.IO.Stream retStream = response.GetResponseStream();
            List<byte> list = new List<byte>();
            int bt = retStream.ReadByte();
            while (bt != -1)
            {
                list.Add((byte)bt);
                bt = retStream.ReadByte();
            }
            return list.ToArray();
        }
        /// <summary>
        /// Opens the file with FileMode.Open, so a missing file throws. The array is sized to the
        /// file length and filled by a single Read call.
        /// </summary>
        private static byte[] GetPictureData(string imagePath)
        {
            FileStream fs = new FileStream(imagePath, FileMode.Open);
            byte[] byData = new byte[fs.Length];
            fs.Read(byData, 0, byData.Length);
            fs.Close();
            return byData;
        }
    }
}
