/*
 * Reads one container with its attached files, posts a container to the partner endpoint, and
 * reverses a finished loading. QueryContainerDetail reads the view row and then the file rows on a
 * single connection. PushContainerToYH uses only HTTP and the logger. CancelLoading runs three
 * steps on one connection and transaction: it reverts the container, re-derives the status of each
 * waybill in it, then writes an operation log. Nothing is saved until Commit, so a throw at any
 * step leaves both tables as they were.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 查询柜子详情（按柜子Id，或按自编名称），带柜子照片（CONTAINER）与其他附件
        /// </summary>
        public static V_ContainerModel QueryContainerDetail(string Id, string InsideNO)
        {
            // Only one key is needed, and when both are given Id wins at the query choice below.
            if (string.IsNullOrWhiteSpace(Id) && string.IsNullOrWhiteSpace(InsideNO))
            {
                throw new Exception("柜子Id不允许为空！");
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // A blank Id selects by InsideNO, so Id="" with InsideNO="A1" reads the row whose
                // InsideNO is A1.
                string sql = string.IsNullOrWhiteSpace(Id) ? "select top 1 * from V_SAL_Container where InsideNO=@InsideNO"
                                                           : "select top 1 * from V_SAL_Container where Id=@Id";
                V_ContainerModel container = conn.QueryFirstOrDefault<V_ContainerModel>(sql, new { Id, InsideNO });
                // When no row matches, null is returned and the file query is skipped.
                if (container == null) return null;
                // Files are looked up by the Id taken from the view row, so a lookup by InsideNO
                // still finds the attachments.
                List<CabinetPhotoModel> files = conn.Query<CabinetPhotoModel>(@"select TABLEDATAID as ContainerId,FILEURL as ImageUri,TYPE AnnexTypeNumber
                                    from T_BD_FILE where TABLEDATAID=@Id and FORTABLE='T_SAL_CONTAINER'", new { container.Id }).ToList();
                container.CabinetPhotoModelCollection = files.Where(i => i.AnnexTypeNumber == "CONTAINER").ToList();
                // Every row whose type is not CONTAINER lands here, and that includes rows with a
                // null type.
                container.FileCollection = files.Where(i => i.AnnexTypeNumber != "CONTAINER").ToList();
                return container;
            }
        }

        /// <summary>
        /// 完成装柜后把柜子推送给星联（与 CancelLoadingToYH 同一接口格式）
        /// </summary>
        public static HttpResponseModel PushContainerToYH(ContainerModel containerModel)
        {
            HttpResponseModel httpResponseModel = new HttpResponseModel();
            string url = "https://api.partner.example/api/Container/AddContainerToYH";
            string content = JsonConvert.SerializeObject(new { Token = containerModel.Token, Container = containerModel });
            string response_data = CommonFun.HttpPostData(url, content, System.Text.Encoding.UTF8, "application/json");
            // Success needs a parsed object whose code is the string "0". Any other code, or a
            // null parse result, is a Fail carrying the response's msg, or null msg when nothing
            // parsed.
            JObject jObject = JsonConvert.DeserializeObject<JObject>(response_data);
            if (jObject != null && jObject.Value<string>("code") == "0")
            {
                httpResponseModel.code = HttpResponseCode.Success;
            }
            else
            {
                httpResponseModel.code = HttpResponseCode.Fail;
                httpResponseModel.msg = jObject?.Value<string>("msg");
            }
            // The raw response is logged for success and failure alike.
            logger.Info(string.Format("星联返回数据{0},柜子：{1}", response_data, containerModel.InsideNO));
            return httpResponseModel;
        }

        /// <summary>
        /// 取消完成装柜：柜子回到装柜中，柜内运单按仍在已完成柜子中的数量重算出货状态
        /// </summary>
        public static bool CancelLoading(UserSession userSession, string ContainerId, string Token)
        {
            if (string.IsNullOrWhiteSpace(ContainerId))
                throw new Exception("Id不允许为空！");
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The connection must be open before BeginTransaction.
                if (conn.State == ConnectionState.Closed) conn.Open();
                // Neither update persists if anything throws before Commit, because the
                // uncommitted transaction ends when the connection is disposed.
                IDbTransaction transaction = conn.BeginTransaction();
                // The FSTATUS=@Finish guard limits this to finished containers. A count of 0
                // therefore means the container is missing or not finished, and that throws. The
                // finish operator and finish date are cleared as well.
                int count = conn.Execute(@"update T_SAL_CONTAINER set FSTATUS=@Containing,FFINISHOPERATOR=null,FFINISHDATE=null where FID=@Id and FSTATUS=@Finish",
                    new { Id = ContainerId, Containing = ContainerStatus.Containing, Finish = ContainerStatus.Finish }, transaction);
                if (count <= 0)
                    throw new Exception("柜子不存在或未完成装柜");
                // This must run after the container update. By then this container is no longer
                // Finish, so its rows drop out of the sums. Each waybill in it becomes Shipped if
                // the quantity and volume in containers still Finish both reach its totals,
                // PartShipped if they do not, and WaitSip if none remain. Example: a waybill of 10
                // pieces and 2 m³ that has 6 pieces and 1.2 m³ in another finished container
                // becomes PartShipped.
                conn.Execute(@"update t1 set FMODIFIERID=@UserId,FMODIFYDATE=getdate(),
                                    FSTATUS=isnull((select case when a.cQty>=t1.FQTY and a.cVolume>=t1.FVOLUME then @Shipped else @PartShipped end
                                    from (select FWAYBILLID,sum(w.FQTY) as cQty,sum(w.FVOLUME) as cVolume from T_SAL_CONTAINER_W w inner join T_SAL_CONTAINER c on c.FID=w.FCONTAINERID
                                    where c.FSTATUS=@Finish group by FWAYBILLID) as a where a.FWAYBILLID=t1.FID),@WaitSip)
                                    from T_SAL_WAYBILL t1 where t1.FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@Id)",
                    new { Id = ContainerId, userSession?.UserId, Finish = ContainerStatus.Finish, Shipped = WayBillStatus.Shipped, PartShipped = WayBillStatus.PartShipped, WaitSip = WayBillStatus.WaitSip }, transaction);
                // The log joins the same transaction. A non-numeric ContainerId throws in
                // Convert.ToInt64 here, before Commit, so nothing is kept.
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = userSession?.UserId,
                    BillId = Convert.ToInt64(ContainerId),
                    TableName = DBTableName.Container,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = "取消装柜",
                    Contents = string.Format("柜子{0}取消完成装柜", ContainerId),
                    JsonData = JsonConvert.SerializeObject(new { ContainerId }),
                    Remarks = ""
                }, conn, transaction);
                transaction.Commit();
            }
            // This line is reached only after Commit, because failures throw instead of returning
            // false.
            return true;
        }
    }
}
