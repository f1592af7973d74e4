using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Model.BD;

namespace MIROVIA.Services.LY.DAL
{
    public partial class DeliveryOrderDALHelper
    {
    }
}
