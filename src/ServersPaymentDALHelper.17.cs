using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Library;
using System.Security.Cryptography;
using Aliyun.OSS;
using Org.BouncyCastle.Ocsp;
namespace MIROVIA.Services.LY.DAL
{
    public partial class ServersPaymentDALHelper
    {
    }
}
