/*
 * POSTs a string as a UTF-8 JSON body with HttpWebRequest and returns the response text, decoded
 * as UTF-8. Any exception is caught, including an error status raised by GetResponse, and its
 * ToString text is returned in place of the body.
 */
using System;




using System.Text;




using System.Net;


using System.IO;


namespace Universal_cashier_demo.Utils

{
    public class HttpHelper

    {


        /// <param name="PostUrl">Url</param>


        /// <param name="Parameters">参数支持JSonString</param>


        /// <returns>表单信息</returns>
        public static string Post(string PostUrl, string Parameters)
        {
            string result = string.Empty;
            try
            {
                byte[] bs = Encoding.UTF8.GetBytes(Parameters);
                HttpWebRequest HttpWebRequest = (HttpWebRequest)HttpWebRequest.Create(PostUrl);
                HttpWebRequest.Method = "post";
                HttpWebRequest.ContentType = "application/json; charset=UTF-8";
                // ContentLength is the UTF-8 byte count, not the character count, and it has to be
                // set before the request stream is opened.
                HttpWebRequest.ContentLength = bs.Length;
                using (Stream rs = HttpWebRequest.GetRequestStream())
                {
                    rs.Write(bs, 0, bs.Length);
                    rs.Close();
                }
                using (HttpWebResponse Response = (HttpWebResponse)HttpWebRequest.GetResponse())
                {
                    Stream HttpResponseStream = Response.GetResponseStream();
                    StreamReader mystreamreader = new StreamReader(HttpResponseStream, Encoding.UTF8);
                    result = mystreamreader.ReadToEnd();
                    mystreamreader.Close();
                    Response.Close();
                }
            }
            catch (System.Exception e)
            {
                // For example, a timeout or a 500 response produces exception text here that looks
                // like an ordinary return value.
                result = e.ToString();
            }
            return result;
        }

    }

}
