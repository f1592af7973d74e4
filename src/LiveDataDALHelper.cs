/*
 * Keeps one dashboard row per department and channel pair in T_SAL_LIVEDATA and reads it back.
 * Each method opens its own SqlConnection and binds the same LiveDataModel to its SQL as Dapper
 * parameters. AddLiveData and ModifyLiveData first validate the model. They then check for a
 * clashing department and channel pair, write the row, and log an operation only when the write
 * took effect. QueryLiveData returns rows that can be filtered, with derived capacity and date
 * columns. QueryLiveDataTotalbyChannel sums capacities for each channel.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 看板
    /// </summary>
  public  class LiveDataDALHelper
    {
        public static bool AddLiveData(LiveDataModel liveDataModel)
        {
            // Stays false unless the insert returns a positive identity, so the caller can tell a
            // completed insert apart from one that produced no id.
            bool re = false;
            try
            {
                if (liveDataModel == null)
                    throw new Exception("更新内容不能为空！");

                // The null test is listed separately from the range test, so both an unset value
                // and a value of zero or less are rejected with the same message.
                if (liveDataModel.DepartmentId == null||liveDataModel.DepartmentId<=0)
                    throw new Exception("事业部不能为空！");

                if (liveDataModel.ChannelId == null||liveDataModel.ChannelId<=0)
                    throw new Exception("渠道不能为空！");
                // The helper turns the model into SQL fragments. InsertField and InsertValue are
                // placed into the insert text below, so a null result has to stop the method here.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<LiveDataModel>(liveDataModel);
                if (searchFormate == null) throw new Exception("插入内容不能为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Enforces uniqueness of the department and channel pair in code before
                    // inserting: any existing row at all aborts the add.
                    string sql = string.Format(@"select FID as Id from T_SAL_LIVEDATA where FDEPARTMENTID=@DepartmentId and FCHANNELID=@ChannelId ");
                    var searchResult = conn.Query<long>(sql, liveDataModel).ToList();
                    if (searchResult!=null&&searchResult.Count>0)
                    {
                        throw new Exception("已经存在相同事业部和渠道的数据，请勿重复添加");
                    }
                    // SCOPE_IDENTITY() in the same batch returns the FID generated by this insert,
                    // and QueryFirstOrDefault reads it as the new id.
                    sql = string.Format(@"insert T_SAL_LIVEDATA {0}
                                                                values {1};SELECT SCOPE_IDENTITY();",searchFormate.InsertField,searchFormate.InsertValue);
                    int id = conn.QueryFirstOrDefault<int>(sql, liveDataModel);
                    re = id > 0;

                    #region 记录日志
                    // Only a successful insert is logged, and the new identity is used as the
                    // log's bill id.
                    if (re)
                    {

                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = liveDataModel.CreaterId,
                            BillId = id,
                            TableName = DBTableName.LiveData,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Create,
                            Contents = "创建看板信息",
                            JsonData = StringUtils.JsonToString(liveDataModel)
                        });
                    }
                    #endregion


                }

            }
            catch (Exception er)
            {
                throw er;
            }
            return re;
        }

        public static bool ModifyLiveData(LiveDataModel liveDataModel)
        {
            bool re = false;
            try
            {
                if (liveDataModel == null)
                    throw new Exception("更新内容不能为空！");
                if (liveDataModel.DepartmentId == null || liveDataModel.DepartmentId <= 0)
                    throw new Exception("事业部不能为空！");

                if (liveDataModel.ChannelId == null || liveDataModel.ChannelId <= 0)
                    throw new Exception("渠道不能为空！");
                // PKField supplies the WHERE clause of the update, so an empty value would leave
                // no primary key condition and the method refuses it.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<LiveDataModel>(liveDataModel);
                if (searchFormate == null) throw new Exception("更新内容不能为空！");
                if (string.IsNullOrWhiteSpace(searchFormate.PKField)) throw new Exception("更新时不能没有主键！");
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The FID <> @Id term excludes the row being edited. For example, re-saving
                    // row 7 with its own department and channel passes, but moving it onto a pair
                    // already held by row 9 is rejected.
                    string sql = string.Format(@"select FID as Id from T_SAL_LIVEDATA where FDEPARTMENTID=@DepartmentId and FCHANNELID=@ChannelId and FID <> @Id");
                    var searchResult = conn.Query<long>(sql, liveDataModel).ToList();
                    if (searchResult != null && searchResult.Count > 0)
                    {
                        throw new Exception("已经存在相同事业部和渠道的数据，请勿重复添加");
                    }
                    sql = string.Format(@"Update T_SAL_LIVEDATA set {0}
                                                                where  {1};", searchFormate.UpdateField, searchFormate.PKField);
                    // Execute returns the number of affected rows. If no row matches the key, this
                    // is 0, so the result is false and no log is written.
                    int result = conn.Execute(sql, liveDataModel);
                    re = result > 0;

                    #region 记录日志
                    if (re)
                    {

                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = liveDataModel.ModifierId,
                            BillId = liveDataModel.Id,
                            TableName = DBTableName.LiveData,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Modify,
                            Contents = "修改看板信息",
                            JsonData = StringUtils.JsonToString(liveDataModel)
                        });
                    }
                    #endregion

                }
            }
            catch (Exception er)
            {
                throw er;
            }
            return re;
        }

        public static List<LiveDataModel> QueryLiveData(LiveDataModel liveDataModel)
        {
            List<LiveDataModel> re = new List<LiveDataModel>();
            try
            {
                // Starting with the always-true 1=1 lets each optional filter be appended with a
                // plain " and ". For example, DepartmentId 3 with ChannelId 0 gives " 1=1  and
                // FDEPARTMENTID=@DepartmentId". With a null model, all rows are returned.
                string filterSql = " 1=1 ";
                if (liveDataModel != null && liveDataModel.DepartmentId > 0)
                {
                    filterSql += string.Format(" and FDEPARTMENTID=@DepartmentId");
                }
                if (liveDataModel != null && liveDataModel.ChannelId > 0)
                {
                    filterSql += string.Format(" and FCHANNELID=@ChannelId");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The left joins keep dashboard rows even when no matching support info
                    // exists, and the name columns are then null. EarlyWarning is forced to 0 when
                    // capacity is zero or below, which avoids a divide by zero. Convert style 20
                    // truncated to char(10) yields yyyy-mm-dd. Null or empty ETA, ETD and
                    // cut-order dates come back as '' instead of a date. Rows are ordered by
                    // department sequence and then channel sequence.
                    string sql = string.Format(@"select a.FId as Id,FDEPARTMENTID DepartmentId,FCHANNELID ChannelId,FCABINETS Cabinets,FWAREHOUSECAPACITY WarehouseCapacity,
                                                FUSEDCAPACITY UsedCapacity,(FWAREHOUSECAPACITY-FUSEDCAPACITY) as ResidualCapacity,
                                                case when FWAREHOUSECAPACITY<=0 then 0 else (FUSEDCAPACITY/FWAREHOUSECAPACITY) end as EarlyWarning,
                                                 Convert(char(10),FSAILINGDATE,20) as SailingDate,b.FNAME as ChannelName,c.FNAME as DepartmenName,FISCUTORDER as IsCutOrder,
                                                case when isnull(FETADATE,'')='' then '' else Convert(char(10),FETADATE,20) end as ETADate, 
                                                case when isnull(FETDDATE,'')='' then '' else Convert(char(10),FETDDATE,20) end as ETDDate,
                                                case when isnull(FCUTORDERDATE,'')='' then '' else Convert(char(10),FCUTORDERDATE,20) end as CutOrderDate
                                                from T_SAL_LIVEDATA a  left join T_BD_SUPPORTINFO b on a.FCHANNELID=b.FID 
                                                left join T_BD_SUPPORTINFO c on a.FDEPARTMENTID=c.FID 
                                                               where  {0} order by c.Fseq,b.Fseq;", filterSql);
                    re = conn.Query<LiveDataModel>(sql,liveDataModel).ToList();

                }

            }
            catch (Exception er)
            {
                throw er;
            }
            return re;
        }

        /// <summary>
        /// 按渠道查询看板
        /// </summary>
        /// <param name="liveDataModel"></param>
        /// <returns></returns>
        public static List<LiveDataModel> QueryLiveDataTotalbyChannel(LiveDataModel liveDataModel)
        {
            List<LiveDataModel> re = new List<LiveDataModel>();
            try
            {
                string filterSql = " 1=1 ";
               
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows are grouped per channel. For example, two channel-5 rows with
                    // capacities 100 and 50 and used amounts 30 and 20 give WarehouseCapacity 150,
                    // UsedCapacity 50 and ResidualCapacity 100. Ordering follows the channel's
                    // FSEQ.
                    string sql = string.Format(@"select FCHANNELID ChannelId,sum(FWAREHOUSECAPACITY) WarehouseCapacity,
                                                sum(FUSEDCAPACITY) UsedCapacity,(sum(FWAREHOUSECAPACITY)-sum(FUSEDCAPACITY)) as ResidualCapacity,
                                                b.FNAME as ChannelName,b.FSEQ
                                                from T_SAL_LIVEDATA a  left join T_BD_SUPPORTINFO b on a.FCHANNELID=b.FID 
                                                 where  {0} group by FCHANNELID,b.FNAME,b.FSEQ order by b.FSEQ 
                                                              ;", filterSql);
                    re = conn.Query<LiveDataModel>(sql, liveDataModel).ToList();

                }

            }
            catch (Exception er)
            {
                throw er;
            }
            return re;
        }




    }
}
