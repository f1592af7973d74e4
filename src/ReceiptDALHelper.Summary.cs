using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 收货
    /// </summary>
    public partial class ReceiptDALHelper
    {



    }
}
