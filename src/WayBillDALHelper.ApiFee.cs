// AddWaybillFee in the form the API waybill callers use: it hands on to the WayBillModel form.
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 接口运单新增费用记录（按运单的ID、客户、公司、创建人和保险费）
        /// </summary>
        public static bool AddWaybillFee(WayBillModelApi wayBillModel, IDbTransaction oDbTransaction, SqlConnection oDapper, UserSession userSession = null)
        {
            return AddWaybillFee(new WayBillModel
            {
                Id = wayBillModel.Id,
                CustomerId = wayBillModel.CustomerId,
                CompanyId = wayBillModel.CompanyId,
                CreaterId = wayBillModel.CreaterId,
                InsuranceCost = wayBillModel.InsuranceCost
            }, oDbTransaction, oDapper, userSession);
        }
    }
}
