// PLAIN STAND-IN written for this project: the Aliyun cloud API client (used to send SMS) is a cloud
// service no registry serves and this machine cannot reach. The request is built as the callers do;
// sending it fails with ClientException "SDK.ServerUnreachable", which the callers catch and report.
using System;
using System.Collections.Generic;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Profile;

namespace Aliyun.Acs.Core
{
    public class DefaultAcsClient
    {
        readonly IClientProfile profile;
        public DefaultAcsClient(IClientProfile profile) { this.profile = profile; }

        public CommonResponse GetCommonResponse(CommonRequest request)
        {
            throw new ClientException("SDK.ServerUnreachable",
                "cloud API not reachable from here: " + request.Action + " at " + request.Domain + " (" + profile.RegionId + ") not sent");
        }
    }

    public class CommonRequest
    {
        public MethodType Method { get; set; }
        public string Domain { get; set; }
        public string Version { get; set; }
        public string Action { get; set; }
        public Dictionary<string, string> QueryParameters { get; } = new Dictionary<string, string>();
        public void AddQueryParameters(string name, string value) => QueryParameters[name] = value;
    }

    public class CommonResponse
    {
        public string Data { get; set; }
    }
}

namespace Aliyun.Acs.Core.Http
{
    public enum MethodType { GET, PUT, POST, DELETE, HEAD, OPTIONS }
}

namespace Aliyun.Acs.Core.Profile
{
    public interface IClientProfile
    {
        string RegionId { get; }
    }

    public class DefaultProfile : IClientProfile
    {
        DefaultProfile(string regionId) { RegionId = regionId; }
        public string RegionId { get; }

        public static DefaultProfile GetProfile(string regionId, string accessKeyId, string secret) => new DefaultProfile(regionId);
    }
}

namespace Aliyun.Acs.Core.Exceptions
{
    public class ClientException : Exception
    {
        public ClientException(string errorCode, string errorMessage) : base(errorCode + " : " + errorMessage) { ErrorCode = errorCode; }
        public string ErrorCode { get; }
    }

    public class ServerException : ClientException
    {
        public ServerException(string errorCode, string errorMessage) : base(errorCode, errorMessage) { }
    }
}
