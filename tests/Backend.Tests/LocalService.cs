using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Backend.Tests
{
    /// <summary>
    /// An outside service answered on this machine: serves one request at the given address
    /// (e.g. "http://127.0.0.1:18730/") with a reply written by hand in the service's format.
    /// </summary>
    internal static class LocalService
    {
        internal static Task<(NameValueCollection headers, string pathAndQuery, string body)> Serve(string prefix, string reply)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            return Task.Run(() =>
            {
                try
                {
                    var ctx = listener.GetContext();
                    var body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    var bytes = Encoding.UTF8.GetBytes(reply);
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.KeepAlive = false;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                    return (ctx.Request.Headers, ctx.Request.Url.PathAndQuery, body);
                }
                finally
                {
                    listener.Stop();
                }
            });
        }
    }
}
