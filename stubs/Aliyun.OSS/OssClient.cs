// Replacement written for this project (the Aliyun OSS SDK is not served): object storage kept in a
// local folder. The folder comes from the endpoint the callers pass (setting "endpoint"): a local path or
// file:// URI is used as it is; an http(s) endpoint maps to <app folder>/oss/<host>; an empty one to
// <app folder>/oss. An object is the file <folder>/<bucket>/<key>.
using System;
using System.IO;
using System.Security.Cryptography;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public class OssClient
    {
        readonly string root;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            root = RootOf(endpoint);
        }

        static string RootOf(string endpoint)
        {
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            if (string.IsNullOrWhiteSpace(endpoint)) return Path.Combine(baseDir, "oss");
            if (Uri.TryCreate(endpoint, UriKind.Absolute, out var uri))
            {
                if (uri.IsFile) return uri.LocalPath;
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) return Path.Combine(baseDir, "oss", uri.Host);
            }
            if (Path.IsPathRooted(endpoint)) return endpoint;
            return Path.Combine(baseDir, "oss", endpoint.Trim('/'));
        }

        string PathOf(string bucketName, string key)
        {
            if (string.IsNullOrEmpty(bucketName)) throw new ArgumentException("bucketName is empty");
            if (string.IsNullOrEmpty(key) || key.StartsWith("/") || key.Contains("..")) throw new ArgumentException("invalid object key: " + key);
            return Path.Combine(root, bucketName, key.Replace('/', Path.DirectorySeparatorChar));
        }

        public PutObjectResult PutObject(string bucketName, string key, Stream content)
        {
            var file = PathOf(bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write)) content.CopyTo(fs);
            return new PutObjectResult { ETag = ETagOf(file) };
        }

        public PutObjectResult PutObject(string bucketName, string key, string fileToUpload)
        {
            using (var fs = File.OpenRead(fileToUpload)) return PutObject(bucketName, key, fs);
        }

        public OssObject GetObject(string bucketName, string key) => GetObject(new GetObjectRequest(bucketName, key));

        /// <summary>The object's content (read into memory); OssException "NoSuchKey" when it is missing.</summary>
        public OssObject GetObject(GetObjectRequest request)
        {
            var file = PathOf(request.BucketName, request.Key);
            if (!File.Exists(file)) throw new OssException("NoSuchKey", "The specified key does not exist: " + request.Key);
            var bytes = File.ReadAllBytes(file);
            return new OssObject { Content = new MemoryStream(bytes, false) };
        }

        static string ETagOf(string file)
        {
            using (var md5 = MD5.Create())
            using (var fs = File.OpenRead(file))
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
        }
    }

    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; }
        public string Key { get; }
    }

    public class PutObjectResult
    {
        public string ETag { get; set; }
    }

    public class OssObject : IDisposable
    {
        public Stream Content { get; set; }
        public void Dispose() => Content?.Dispose();
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public string ErrorCode { get; }
    }
}
