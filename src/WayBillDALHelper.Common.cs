// Members of WayBillDALHelper that its pieces and other helpers call: the logger, text-to-number helpers, two plain waybill queries and waybill receiving.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        // The one logger of the class.
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 文本转数字，空为0，按位数四舍五入
        /// </summary>
        public static decimal stringToDecimal(string value, int digits = 3)
        {
            // Blank text gives 0. Non-numeric text throws from Convert.ToDecimal. For example, '
            // 2.3456 ' with the default 3 digits gives 2.346.
            if (string.IsNullOrWhiteSpace(value)) return 0;
            return Math.Round(Convert.ToDecimal(value.Trim()), digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 文本转整数，空为0
        /// </summary>
        public static long stringToLong(string value)
        {
            // The value is rounded to 0 digits, half away from zero, before conversion, so '2.5'
            // gives 3 and '-2.5' gives -3.
            return Convert.ToInt64(stringToDecimal(value, 0));
        }

        /// <summary>
        /// 按已赋值的字段查询运单（V_SAL_WAYBILL）
        /// </summary>
        public static List<V_WayBillModel> QueryWayBill(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            SearchFormateModel sfmModel = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
            string sWhere = " 1=1 ";
            // A non-empty PKField means only the id filter is used and QueryField is ignored. With
            // neither set, every row of the view is returned.
            if (!string.IsNullOrWhiteSpace(sfmModel.PKField))
                sWhere += " and a.Id=@Id";
            else if (!string.IsNullOrWhiteSpace(sfmModel.QueryField))
                sWhere += " and " + sfmModel.QueryField;
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The model's properties are bound by name, so @Id and any placeholders in
                // QueryField must match them.
                return conn.Query<V_WayBillModel>("select a.* from V_SAL_WAYBILL a where " + sWhere, v_WayBillModel).ToList();
            }
        }

        /// <summary>
        /// 运单收货：新增一行运单体积并重算运单件数、重量、体积
        /// </summary>
        public static void WayBillReceiving(WayBillVolumeModel wayBillVolumeModel, UserSession userSession)
        {
            if (wayBillVolumeModel == null || wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId <= 0)
                throw new Exception("运单号不可为空");
            SearchFormateModel search = CommonFunctionHelper.GetSearchFormate(wayBillVolumeModel);
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                conn.Open();
                using (IDbTransaction transaction = conn.BeginTransaction())
                {
                    // The volume row is inserted before the recalculation and in the same
                    // transaction, so the sums below include it. If either statement fails,
                    // nothing is committed.
                    conn.Execute("insert T_SAL_WAYBILL_V " + search.InsertField + " values " + search.InsertValue, wayBillVolumeModel, transaction);
                    // Each total is a fresh sum over all volume rows of the waybill, not an
                    // increment, so repeated receiving stays consistent. Weight and volume are
                    // cast to decimal(23,3), while FCUSTOMERVOLUME takes the raw volume sum.
                    conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        from T_SAL_WAYBILL t1 where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// 查询生成派送单XML的运单（BillId为逗号分隔的运单ID）
        /// </summary>
        public static List<ContainerSendWayBillModel> QueryWayBill_XML(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            // BillId is split on commas and blank pieces are dropped, so '12, 15,' gives [12, 15].
            // Any piece that is not a number makes long.Parse throw.
            List<long> ids = Convert.ToString(v_WayBillModel?.BillId).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => long.Parse(s.Trim())).ToList();
            // An empty id list returns early without a query.
            if (ids.Count == 0) return new List<ContainerSendWayBillModel>();
            // The left joins keep waybills that have no customer, fee or container. Each matching
            // fee row or container row produces its own output row.
            string sql = @"select sw.FID Id, sw.FCUSTOMERID CustomerId, cus.FNAME CustomerName, sw.FMARKS Marks, scw.FDELIVERYNO DeliveryNo,
                                  sw.FTEL ShipToTel, sc.FInsideNO InsideNO, sw.FAddress ShipAddress, sw.FReceveCompany ReceveCompany,
                                  sw.FCREATEDATE WaybillDate, sw.FConsignees ShipToContact, cus.FCONSIGNEES CustomerContact, cus.FTEL CustomerTel,
                                  cus.FCorporateName CorporateName, cus.FADDRESS CustomerAddress, scw.FExportDoDate ExportDoDate,
                                  sw.FVOLUME Volume, fee.FACTUALPAYMENT TotalAmount, sw.FQTY QTY, sc.FID ContainerId
                           from T_SAL_WayBill sw
                           left join T_BD_CUSTOMER cus on cus.FID = sw.FCUSTOMERID
                           left join T_SAL_WayBill_FEE fee on fee.FWAYBILLID = sw.FID
                           left join T_SAL_Container_W scw on scw.FWAYBILLID = sw.FID
                           left join T_SAL_Container sc on sc.FID = scw.FContainerId
                           where sw.FID in @Ids order by sw.FID";
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                return conn.Query<ContainerSendWayBillModel>(sql, new { Ids = ids }).ToList();
            }
        }
    }
}
