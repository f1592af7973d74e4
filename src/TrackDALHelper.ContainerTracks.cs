/*
 * Deletes and lists container track records through Dapper, opening a SQL Server connection per
 * call from the configured connection string. Deletion removes one track row, rebuilds the
 * container's latest-track summary, may change the container status and writes an operation log on
 * the same connection. The query builds a filter string from the search model and reads the track
 * view. Both methods pass any failure on to the caller.
 */
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using System.Linq;
using System.Collections.Generic;
using MIROVIA.Services.LY.Library;
using System;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {

        /// <summary>
        /// 删除柜子轨迹（增加更改多次落港）
        /// </summary>
        /// <param name="supportTrackModel"></param>
        /// <returns></returns>
        public static bool DelContainerTrack(SupportTrackModel supportTrackModel)
        {
            var res = false;

            try
            {
                // Id must be a positive number, so a null model, a null Id or zero is rejected
                // before any connection is opened.
                if (supportTrackModel == null || supportTrackModel.Id == null || supportTrackModel.Id < 1)
                {
                    throw new Exception($"传入的参数不对，轨迹Id不允许为空！");
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = $"delete T_SAL_CONTAINER_T where FID = @Id; ";

                    // Rebuilds FNEWTRACK for the container as the support-info name, a comma and
                    // the yyyy-mm-dd date of its latest-dated remaining track; when no dated track
                    // remains, the left join yields null and the column becomes an empty string.
                    sql += $@"update t1 set t1.FNEWTRACK = isnull(t2.track,'') from T_SAL_CONTAINER t1
                                    left join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 23) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID =@ContainerId;";

                    // Both statements run as one batch, so result is the combined count of rows
                    // affected by the delete and the update; @Id and @ContainerId are read from
                    // the model's properties.
                    var result = conn.Execute(sql, supportTrackModel);

                    // 修改柜走状态
                    var sql1 = $@"SELECT 1
                                                        FROM T_SAL_CONTAINER_T T1
                                                        JOIN T_BD_SUPPORTINFO T2 ON T1.FTRACKID = T2.FID
                                                        WHERE T1.FCONTAINERID = @Id
                                                          AND T2.FNAME = '已到港'
                                                        ";
                    // Runs after the delete, so it only sees the tracks that remain for the
                    // container.
                    bool bl = conn.Query<int>(sql1, new { Id = supportTrackModel.ContainerId }).Any();
                    // The status changes only when the removed track was the arrival one, the
                    // batch affected rows, and no other arrival track is left for the container.
                    if (supportTrackModel.TrackName == "已到港" && result > 0&&!bl)
                    {
                        var sql2 = $@"update T_SAL_CONTAINER SET FSTATUS = '已完成' WHERE FID = @ContainerId";
                        var result2 = conn.Execute(sql2, supportTrackModel);
                    }

                    res = result > 0 ? true : false;

                    if (res)
                    {
                        logger.Info($"删除柜子轨迹{(res ? "成功" : "失败")},参数：{StringUtils.JsonToString(supportTrackModel)}");

                        // The log is written only when rows were affected, and it reuses the open
                        // connection.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = supportTrackModel.CreaterId,
                            BillId = supportTrackModel.ContainerId,
                            TableName = DBTableName.Container,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "删除柜子轨迹",
                            Contents = $"删除柜子{supportTrackModel.ContainerId}的轨迹：{supportTrackModel.Id}",
                            JsonData = "",
                            Remarks = $","
                        }, conn);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return res;
        }


        /// <summary>
        /// 查询柜子轨迹
        /// </summary>
        /// <param name="v_supportTrackModel"></param>
        /// <returns></returns>
        public static List<V_SupportTrackModel> QueryContainerTrack(V_SupportTrackModel v_SupportTrackModel)
        {
            List<V_SupportTrackModel> models = new List<V_SupportTrackModel>();
            try
            {
                // A non-empty PKField restricts the query to the Id parameter; otherwise
                // QueryField is appended to the SQL text as given.
                var formate = CommonFunctionHelper.GetSearchFormate(v_SupportTrackModel);
                string filter = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(formate.PKField))
                {
                    filter += $" and FId=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(formate.QueryField))
                    filter += $" and " + formate.QueryField;

                if (!string.IsNullOrWhiteSpace(v_SupportTrackModel.Keywords))
                {
                    // Changes the keyword on the caller's model itself, before the parameters are
                    // built from it, so @Keywords matches anywhere in InsideNO; for example abc
                    // becomes %abc%.
                    v_SupportTrackModel.Keywords = $"%{v_SupportTrackModel.Keywords}%";

                    filter += $" and InsideNO like @Keywords";
                }

                var parameters = new DynamicParameters(v_SupportTrackModel);

                if (!string.IsNullOrWhiteSpace(v_SupportTrackModel.BegEndDate))
                {
                    // Splits the range text on a spaced hyphen into start and end; text without
                    // that separator gives one element, and reading the second one throws.
                    string[] diffDate = v_SupportTrackModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // When a keyword is given, the date range is ignored.
                    if (string.IsNullOrWhiteSpace(v_SupportTrackModel.Keywords))
                    {
                        parameters.Add("BegDate", diffDate[0]);
                        parameters.Add("EndDate", diffDate[1]);
                        // Day-level comparison makes both ends inclusive: a CreateDate on the
                        // start or end day passes, while one a day before the start gives DATEDIFF
                        // 1 and is excluded.
                        filter += $" and DATEDIFF(dd,CreateDate,@BegDate)<=0 and DATEDIFF(dd,CreateDate,@EndDate)>=0 ";
                    }
                }

                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    
                    // Rows without a track name are left out, and the newest tracks come first.
                    var sql = $@"select Id,ContainerId, InsideNO, TrackName, TrackEnName, CreateDate,Remarks 
                                                  ,CreaterName,EnRemarks
                                               from V_BD_AllContainerTrack             
                                                where  {filter} and isnull(TrackName,'')<>'' order by CreateDate desc;";

                    models = conn.Query<V_SupportTrackModel>(sql, parameters).ToList();
                      
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return models;

        }

    }
}
