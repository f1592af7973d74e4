using System.Web;
using Aspose.Cells;
using System.CodeDom.Compiler;
using MIROVIA.Services.LY.Model;
using Dapper;
using MIROVIA.Services.LY.DAL.ToolClass;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExcelHeper
    {

    }
}
