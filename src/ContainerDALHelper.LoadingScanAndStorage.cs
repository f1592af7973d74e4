/*
 * Handles the container loading scan and the container arrival and storage records, with Dapper
 * queries over a SqlConnection whose connection string comes from ConfigHelper.
 * CheckContainerLoadingInfo validates a container and waybill and returns a model whose IsLoading
 * flag ("0" when no link row exists, "1" when one exists) is meant to be passed back to
 * ContainerLoadingScan. ContainerLoadingScan then inserts a T_SAL_CONTAINER_W link row, marks an
 * existing one as scanned, or marks it as unloaded when the flag is "2". The storage methods list
 * finished containers and T_SAL_CABINETWAYBILL rows, turn forecast rows into arrived rows or copy
 * a container's contents into that table, and set remarks in bulk. Each method opens its own
 * connection, and failures surface as exceptions.
 */
using Dapper;
using System;
using System.Linq;
using System.Data;
using MIROVIA.Services.LY.Model;
using System.Collections.Generic;
using MIROVIA.Services.LY.Library;
using static Dapper.SqlMapper;
using System.Data.SqlClient;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 集装箱操作
    /// </summary>
    public partial class ContainerDALHelper
    {
        #region 集装箱操作接口

        /// <summary>
        /// 校验集装箱状态及运单状态
        /// </summary>
        /// <param name="containerLoadingModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static ContainerLoadingModel CheckContainerLoadingInfo(ContainerLoadingModel containerLoadingModel, UserSession userSession)
        {
            bool result = false;
            ContainerLoadingModel loadingInfo = new ContainerLoadingModel();
            IDbTransaction transaction = null;
            try
            {
                #region  参数验证
                // The container Id must be present and positive; a null model, a null Id and a
                // zero or negative Id all fail here.
                if (containerLoadingModel == null || containerLoadingModel.Id == null || containerLoadingModel.Id <= 0)
                    throw new Exception("柜子不能为空！");
                if (containerLoadingModel == null || string.IsNullOrWhiteSpace(containerLoadingModel.WayBillNumber))
                    throw new Exception("运单号不能为空！");
                // For any login company other than the three listed, a number containing a dash is
                // cut to the part before the first dash, so "ABC123-2" becomes "ABC123". The
                // trimmed value is written back into the caller's model, so later lookups,
                // messages and the returned model all use it.
                if (containerLoadingModel.WayBillNumber.Contains('-') && userSession.LoginCompany != "pritebex" && userSession.LoginCompany != "galtevan" && userSession.LoginCompany != "melrolin")
                {
                    containerLoadingModel.WayBillNumber = containerLoadingModel.WayBillNumber.Split('-')[0]; 
                }
                #endregion

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A newly constructed connection starts closed, so it is opened here before a
                    // transaction can begin.
                    if (conn.State == System.Data.ConnectionState.Closed)
                        conn.Open();
                    // The transaction covers only the three reads below and is committed after the
                    // last one.
                    transaction = conn.BeginTransaction();
                    // The container must exist and still be in Containing status; a container in
                    // any other status returns no row and is rejected below.
                    string sql = $@"select t1.FId from T_SAL_CONTAINER t1 where t1.FID = @Id and FSTATUS=@Status ";
                    string id = conn.QueryFirstOrDefault<string>(sql, new { Id = containerLoadingModel.Id, Status = ContainerStatus.Containing, }, transaction);
                    if (string.IsNullOrWhiteSpace(id))
                    {
                        throw new Exception($@"未找到柜子或者柜子已完成装柜");
                    }
                    // The waybill matches either on its number or on its numeric id rendered as
                    // text, so scanning either value works. Rows with a null or zero FQTY are
                    // excluded, and QueryFirstOrDefault<long> yields 0 when nothing matches, which
                    // the check below treats as not found.
                    sql = $@"select FID from T_SAL_WAYBILL where isnull(FQTY,0)>0 and (FNUMBER=@Number or Convert(varchar,FId)=@Number)";
                    long waybillId = conn.QueryFirstOrDefault<long>(sql, new { Number = containerLoadingModel.WayBillNumber, }, transaction);
                    if (waybillId <= 0)
                    {
                        throw new Exception($@"未找到运单{containerLoadingModel.WayBillNumber}或者运单没有体积信息");
                    }
                    // Looks for an existing link between this container and this waybill; the
                    // container id is passed as the string read above.
                    sql = $@"select FWAYBILLID WayBillId,FCONTAINERID Id,FISSCAN IsScan from T_SAL_CONTAINER_W where FCONTAINERID = @Id and FWayBillId=@WaybillId ";
                    loadingInfo = conn.QueryFirstOrDefault<ContainerLoadingModel>(sql, new { Id = id, WaybillId = waybillId }, transaction);
                    transaction.Commit();
                    // With no link row, IsLoading "0" tells ContainerLoadingScan to insert a new
                    // row, and the ids found above are filled in so that call can bind them.
                    if(loadingInfo == null)
                    {
                        loadingInfo = new ContainerLoadingModel();
                        loadingInfo.IsLoading = "0";
                        loadingInfo.Id = Convert.ToInt64(id);
                        loadingInfo.WayBillId = waybillId;
                        loadingInfo.WayBillNumber = containerLoadingModel.WayBillNumber;
                        return loadingInfo;
                    }
                    // IsScan "1" means the waybill was already scanned into this container, so a
                    // repeat scan is rejected; any other value, including "2" set on unloading,
                    // falls through.
                    if (loadingInfo.IsScan == "1")
                    {
                        throw new Exception($@"运单{containerLoadingModel.WayBillNumber}已扫描装柜，请勿重复扫描");
                    }
                    // IsLoading "1" tells ContainerLoadingScan to mark the existing link row as
                    // scanned instead of inserting one.
                    loadingInfo.IsLoading = "1";
                    return loadingInfo;
                }
            }
            catch (Exception ex)
            { 
                throw ex;
            }
        }

        
        /// <summary> 
        /// 装柜扫描
        /// </summary>
        /// <returns></returns>
        public static bool ContainerLoadingScan(ContainerLoadingModel containerLoadingModel, UserSession userSession)
        {
            bool result = false;
            #region 参数检验
            if (containerLoadingModel == null || containerLoadingModel.Id == null || containerLoadingModel.Id <= 0)
                throw new Exception("柜子不能为空！");
            // The waybill can be given either by id or by number, and at least one is required.
            if (containerLoadingModel == null || ((containerLoadingModel.WayBillId == null || containerLoadingModel.WayBillId <= 0) && string.IsNullOrWhiteSpace(containerLoadingModel.WayBillNumber)))
                throw new Exception("运单号不能为空！");
            #endregion
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Empty;
                    #region 获取扫描货物运输信息
                    string waybillCondition = "";
                    // When both are given, the number wins. It is bound as a parameter from the
                    // model, while the id is written into the SQL as a number.
                    if (!string.IsNullOrWhiteSpace(containerLoadingModel.WayBillNumber))
                    {
                        waybillCondition = $@" FNUMBER=@WayBillNumber";
                    }
                    else if (containerLoadingModel.WayBillId != null && containerLoadingModel.WayBillId > 0)
                    {
                        waybillCondition = $@" FID={containerLoadingModel.WayBillId}";
                    }
                    // The remaining amounts are the waybill totals minus the sums over its link
                    // rows in every container. For example, FQTY 10 with 6 already loaded
                    // elsewhere gives QTY 4. ScanCount is FQTY minus the summed FSCANCOUNT.
                    sql = $@"select FID Id,isnull(t1.FQTY,0)-isnull(t2.QTY,0) QTY,isnull(FWeight,0)-isnull(t2.Weight,0) Weight,isnull(t1.FQTY,0)-isnull(t2.ScanCount,0) ScanCount
                                        ,isnull(FVolume,0)-isnull(t2.Volume,0) Volume,FSHIPPINGMETHODID ShippingMethodId,FPORTID PortId from T_SAL_WAYBILL t1 
                    left join (select FWAYBILLID,sum(FQTY) QTY,sum(FWEight) Weight,sum(FVOLUME) Volume,sum(FSCANCOUNT) ScanCount from  T_SAL_CONTAINER_W group by FWAYBILLID) t2 on t1.FId=t2.FWAYBILLID
                                            where {waybillCondition} ";
                    // Dapper takes the parameter values from the model's properties, so
                    // @WayBillNumber binds to WayBillNumber.
                    V_WayBillModel waybill = conn.QueryFirstOrDefault<V_WayBillModel>(sql, containerLoadingModel);
                    if (waybill == null)
                    {
                        throw new Exception($@"未找到运单{containerLoadingModel.WayBillNumber}");
                    }
                    // The resolved id is stored back into the model so the later insert and
                    // updates can bind it even when only a number was scanned.
                    containerLoadingModel.WayBillId = Convert.ToInt32(waybill.Id);
                    #endregion
                    // A missing or "0" IsLoading means no link row exists yet, so the waybill must
                    // pass every check below before a row is inserted.
                    if (string.IsNullOrWhiteSpace(containerLoadingModel.IsLoading) || containerLoadingModel.IsLoading == "0")
                    {
                        if (waybill.ShippingMethodId == null || waybill.ShippingMethodId <= 0)
                        {
                            throw new Exception($@"运单{containerLoadingModel.WayBillNumber}的运输方式未选择");
                        }
                        if (waybill.PortId == null || waybill.PortId <= 0)
                        {
                            throw new Exception($@"运单{containerLoadingModel.WayBillNumber}的目的地未选择");
                        }
                        // QTY here is the remaining quantity, so zero or less means every piece is
                        // already loaded into other containers.
                        if (waybill.QTY == null || waybill.QTY <= 0)
                        {
                            throw new Exception($@"运单{containerLoadingModel.WayBillNumber}已全部在其他柜子装柜，请检查！");
                        }

                        // The container's shipping method and end port must both be set and must
                        // equal the waybill's shipping method and port.
                        sql = $@"select FID Id, FSHIPPINGMETHODID ShippingMethodId,FENDPORTID EndPortId From  T_SAL_CONTAINER where FId=@Id";
                        ContainerModel containerModel = conn.QueryFirstOrDefault<ContainerModel>(sql, containerLoadingModel);
                        if (containerModel == null)
                        {
                            throw new Exception($@"未找到柜子");
                        }
                        if (containerModel.ShippingMethodId == null || containerModel.ShippingMethodId <= 0)
                        {
                            throw new Exception($@"柜子的运输方式未选择");
                        }
                        if (containerModel.EndPortId == null || containerModel.EndPortId <= 0)
                        {
                            throw new Exception($@"柜子的目的地未选择");
                        }

                        if (waybill.ShippingMethodId != containerModel.ShippingMethodId)
                        {
                            throw new Exception($@"运单{containerLoadingModel.WayBillNumber}的运输方式与柜子的运输方式不同，不可装柜");
                        }
                        if (waybill.PortId != containerModel.EndPortId)
                        {
                            throw new Exception($@"运单{containerLoadingModel.WayBillNumber}的目的地与柜子的目的地不同，不可装柜");
                        }
                        // The new link row takes the whole remaining quantity, weight and volume,
                        // is flagged as scanned and appended, and records the local time as text
                        // for its scan date.
                        ContainerWaybillModel model = new ContainerWaybillModel();
                        model.SerialNumber = default(decimal);
                        model.ContainerId = containerLoadingModel.Id;
                        model.WayBillId = containerLoadingModel.WayBillId;
                        model.QTY = waybill.QTY;
                        model.Weight = waybill.Weight;
                        model.Volume = waybill.Volume;
                        model.IsScan = "1";
                        model.IsAppend = "加装";
                        model.ScanDate = DateTime.Now.ToString(); 
                        // GetSearchFormate supplies the InsertField and InsertValue text spliced
                        // into the insert; Execute then binds the values from the same model.
                        SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(model);
                        sql = $@"insert T_SAL_CONTAINER_W {searchFormate.InsertField}
                                                                values {searchFormate.InsertValue};";
                        int execute = conn.Execute(sql, model);
                        result = execute > 0;
                        // After a successful insert, the container statistics are recalculated for
                        // this one waybill through UpdateContainerStatistics.
                        if(result)
                        {
                            List<long> waybillIds = new List<long>();
                            waybillIds.Add(Convert.ToInt64(containerLoadingModel.WayBillId));
						 
                            ContainerDALHelper.UpdateContainerStatistics(waybillIds);
						}
                    }
                    else if (containerLoadingModel.IsLoading == "1")
                    {
                        // IsLoading "1" marks the existing link row as scanned with the server
                        // time; if no row matches, the result is false.
                        sql = $@"update  T_SAL_CONTAINER_W set FISSCAN='1',FSCANDATE=getdate() where FCONTAINERID = @Id and FWayBillId=@WaybillId ";
                        int execute = conn.Execute(sql, containerLoadingModel);
                        result = execute > 0;
                        
                    }
                    else if(containerLoadingModel.IsLoading == "2")
                    {
                        // IsLoading "2" is an unloading scan. For this one login company, each
                        // scan adds 1 to FSCANCOUNT on a row that is not yet unloaded. If no row
                        // is updated, the waybill is reported as already unloaded.
                        if(userSession.LoginCompany == "galtevan")
                        {
                            sql = $@"update T_SAL_CONTAINER_W set FSCANCOUNT=ISNULL(FSCANCOUNT,0)+1,FSCANDATE=getdate() where FCONTAINERID = @Id and FWayBillId=@WaybillId and isnull(FISSCAN,0)<>2";
                            int execute = conn.Execute(sql, containerLoadingModel);
                            result = execute > 0;
                            if(result == false)
                            {
                                throw new Exception($@"运单{containerLoadingModel.WayBillNumber}已卸柜");
                            }
                        }
                        else
                        {
                            // For other companies, ScanCount is forced to 1 so that the first
                            // unloading scan marks the row as unloaded.
                            waybill.ScanCount = 1;
                        }
                        // ScanCount was read before this scan's increment as FQTY minus the summed
                        // scan counts, so a value of 1 means this scan was the last piece. For
                        // example, FQTY 3 with two earlier scans gives 1, and the row becomes "2".
                        if(waybill.ScanCount == 1)
                        {
                            sql = $@"update T_SAL_CONTAINER_W set FISSCAN='2',FSCANDATE=getdate() where FCONTAINERID = @Id and FWayBillId=@WaybillId ";
                            int execute = conn.Execute(sql, containerLoadingModel);
                            result = execute > 0;
						}
                    } 
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // If IsLoading holds any other value, nothing is executed and false is returned.
            return result;
        }
        #endregion


        #region 集装箱实预还接口
        /// <summary>
        /// 查詢集装箱实预还信息接口
        /// </summary>
        /// <param name="containerStorage"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<ContainerStorageModel> QueryContainerStorage(ContainerStorageModel containerStorage, UserSession userSession = null)
        {
            List<ContainerStorageModel> result = new List<ContainerStorageModel>();
            try
            {
                // The condition starts as " 1=1 " so every filter below can simply append "and
                // ...".
                string condition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(containerStorage.Status))
                {
                    // A comma-separated Status list becomes an IN list with single quotes doubled,
                    // so "A,B" becomes in ('A','B'). The property is then cleared before
                    // GetSearchFormate reads the model.
                    condition += $@" and Status in ('{containerStorage.Status.Replace("'", "''").Replace(",", "','")}') ";
					containerStorage.Status = null;
				}
                ///查询条件
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(containerStorage);
                // Filters derived from the model's other properties by GetSearchFormate are
                // appended to the condition.
                if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    condition += " and " + searchFormate.QueryField;
                if (!string.IsNullOrWhiteSpace(containerStorage.Keywords))
                {
                    // The keyword is wrapped in % for a contains match on the job, external and
                    // inside numbers. It is bound from the model when the query runs.
                    containerStorage.Keywords = $@"%{containerStorage.Keywords.Trim()}%";
                    condition += $@" and (JobNo like @Keywords or  ExternalNO like @Keywords or InsideNO like @Keywords)";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The first branch lists Finished containers created within the last 93 days
                    // whose inside number has no T_SAL_CABINETWAYBILL rows yet, with zero carton
                    // counts. The second groups arrived or forecast cabinet rows by container, job
                    // and external number, with Id 0 and summed cartons. UNION drops duplicate
                    // rows. The join adds each container's total unloaded cartons, which the
                    // result is sorted by (descending) before creation date.
                    string sql = $@"select * from (
                        select FId Id, FInsideNO InsideNO, a.FStatus Status,FExternalNO ExternalNO,FTitleNO TitleNO,FJOBNO JobNo
                            ,Convert(nvarchar, FCREATEDATE,20) as CreateDate
                        ,0 CTN,0 UnLoadingCTN from T_SAL_Container a 
                        where (a.FSTATUS='{ContainerStatus.Finish}' and a.FInsideNO not in (select FCONTAINERNO from T_SAL_CABINETWAYBILL) ) and DateDiff(dd,a.FCREATEDATE,getdate())<=93 
                        union 
                        (select 0, FCONTAINERNO InsideNO,max(FSTATUS) Status,FEXTERNALNO ExternalNO,'' TitleNO,FJOBNO JobNo,
                        Convert(nvarchar,max(FCREATEDATE),20) as CreateDate,sum(isnull(FCTN,0)) CTN,sum(isnull(FUNLOADINGCTN,0)) UnLoadingCTN 
                        from T_SAL_CABINETWAYBILL where isnull(FStatus,'') in ('{ContainerStatus.Arrived}','{ContainerStatus.ForCast}')
                            group by FCONTAINERNO,FJOBNO,FEXTERNALNO)
                        ) as t1 left join (select FCONTAINERNO,sum(isnull(FUNLOADINGCTN,0)) TotalUnLoadingCTN  from T_SAL_CABINETWAYBILL group by FCONTAINERNO ) t2
                        on t2.FCONTAINERNO=t1.InsideNO
                        where {condition}  order by TotalUnLoadingCTN desc, CreateDate ;";

                    result = conn.Query<ContainerStorageModel>(sql, containerStorage).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 根据柜子查询明细
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static List<CabinetWaybillModel> QueryContainerStorageDetail(string Id)
        {
            List<CabinetWaybillModel> result = new List<CabinetWaybillModel>();
            try
            {
                // A null, empty or blank id is rejected before any connection is opened.
                if (string.IsNullOrWhiteSpace(Id))
                {
                    throw new Exception("查询内容不能为空！");
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns one row per link row of the container, with waybill details. Because
                    // both joins are left joins, a container with no links still returns a single
                    // row whose waybill columns are null.
                    string sql = $@"select t1.FID ContainerId,t1.FInsideNO InsideNO,t1.FJobNo JobNo
                                                ,t2.FQTY CTN,t2.FWeight WeightA,t2.FVolume CBM,t3.FMarks MarkNo,t3.FNUMBER DONO
                                                ,t3.FConsignee Consignee,t3.FTel Phone,t3.FAddress Address,t3.FPostCode PostCode
                                                ,t3.FState State,t3.FCity City, t3.FGoodsName GoodsName,t3.FFACTUALDECLAREDVALUE COD
                                                from T_SAL_Container t1 left join T_SAL_Container_W t2 on t2.FContainerId=t1.FID
                                                left join T_SAL_WAYBILL t3 on t3.FId=t2.FWAYBILLID
                                                                where  t1.FID=@ContainerId;";
                    result = conn.Query<CabinetWaybillModel>(sql, new { ContainerId = Id }).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 集装箱实预还
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool ContainerStorage(ContainerModel containerModel)
        {
            bool result = false;
            if (containerModel == null)
            {
                throw new Exception("柜子数据不能为空！");
            }
            // The container must be identified by an inside number or by a positive Id.
            if (string.IsNullOrWhiteSpace(containerModel.InsideNO) && (containerModel.Id == null || containerModel.Id <= 0))
                throw new Exception("柜子不能为空！");
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Empty;
                    string condition = " 1=1 ";
                    if (!string.IsNullOrWhiteSpace(containerModel.InsideNO))
                    {
                        condition += $@" and t1.FCONTAINERNO = '{containerModel.InsideNO}'";
                    }
                    if (containerModel.Id > 0)
                    {
                        condition += $@"  and t1.FCONTAINERNO =(select FInsideNO from  T_SAL_Container where FID={containerModel.Id})";
                        // When only the Id is given, the inside number is looked up so the
                        // following query can bind @InsideNO.
                        if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                            containerModel.InsideNO = conn.QueryFirstOrDefault<string>("select FInsideNO from T_SAL_Container where FID=@Id", new { Id = containerModel.Id });
                    }

                    // The container qualifies if it is Finished under that inside number, which
                    // yields Id 0, or if forecast cabinet rows exist for it. Otherwise it was
                    // already stored or is unknown.
                    sql = $@"select 0 Id,FInsideNO InsideNO  from T_SAL_Container where FSTATUS='{ContainerStatus.Finish}' and FInsideNO=@InsideNO
                                        union 
                                        select FID Id,FCONTAINERNO InsideNO from  T_SAL_CABINETWAYBILL where FSTATUS='{ContainerStatus.ForCast}' and  FCONTAINERNO=@InsideNO
                                               ";
                    ContainerModel waybill = conn.QueryFirstOrDefault<ContainerModel>(sql, containerModel);
                    if (waybill == null)
                    {
                        throw new Exception($@"未找到柜子或柜子已入库{containerModel.InsideNO}");
                    }

                    // With no Id, the container's forecast rows in T_SAL_CABINETWAYBILL are
                    // switched to Arrived, and success means at least one row changed.
                    if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
                    {
                        sql = $@"update T_SAL_CABINETWAYBILL set FSTATUS='{ContainerStatus.Arrived}' where FCONTAINERNO=@InsideNO and FSTATUS='{ContainerStatus.ForCast}'";
                        int execute = conn.Execute(sql, containerModel);
                        result = execute > 0;
                    }
                    else
                    {
                        // With an Id, each link row of the container is copied into
                        // T_SAL_CABINETWAYBILL as Arrived, type 'ENT', with its quantity and a
                        // state name found by postcode range. A postcode that falls in several
                        // ranges yields one row per range, and @CreaterId comes from the model.
                        sql = $@"insert T_SAL_CABINETWAYBILL (FCONTAINERNO,FJOBNO,FMARKNO,FDONO,FCREATERID,FSTATUS,FDONOTYPE,FCTN,FSTATE)
                                        select t1.FInsideNO ContainerNo,t1.FJobNo JobNo,t3.FMarks MarkNo,t3.FNUMBER DONO,@CreaterId,'{ContainerStatus.Arrived}','ENT',t2.FQTY,bps.FSTATENAME
                                        from T_SAL_Container t1 left join T_SAL_Container_W t2 on t2.FContainerId=t1.FID
                                        left join T_SAL_WAYBILL t3 on t3.FId=t2.FWAYBILLID
                                        left join T_BD_POSTCODE_STATE bps on bps.FPOSTCODEEND >=t3.FPOSTCODE and bps.FPOSTCODESTART <=t3.FPOSTCODE
                                        where  t1.FId=@Id;";
                        int execute = conn.Execute(sql, containerModel);
                        result = execute > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion



        #region 集装箱运单
        /// <summary>
        /// 查詢集装箱预还运单别表
        /// </summary>
        /// <param name="cabinetWaybillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<CabinetWaybillModel> QueryContainerUnLoadingInfo(CabinetWaybillModel cabinetWaybillModel, UserSession userSession = null)
        {
            List<CabinetWaybillModel> result = new List<CabinetWaybillModel>();
            try
            {
                string condition = " 1=1 ";
                ///查询条件
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(cabinetWaybillModel);
                if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                {
                    // GetSearchFormate's field names are mapped to the F-prefixed columns of
                    // T_SAL_CABINETWAYBILL: an F is inserted after every "and ", and another F is
                    // placed before the whole text.
                    searchFormate.QueryField = searchFormate.QueryField.Replace("and ", "and F");
                    condition += " and F" + searchFormate.QueryField;
                }


                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows are sorted by unloaded cartons, highest first, and then by newest id.
                    // Sorting uses the raw column, so rows with a null count come after every
                    // number, even though the output shows them as 0.
                    string sql = $@"select FID Id, FCONTAINERNO ContainerNo,FMARKNO MarkNo,FJOBNO JobNo,FDONO DONO,FCTN CTN,FDONOTYPE DONOType,
                                                    isnull(FUNLOADINGCTN,0) UpLoadingCTN,FCBM CBM,FWEIGHTA WeightA,FSTATUS Status from  T_SAL_CABINETWAYBILL 
                                                                where  {condition} order by FUNLOADINGCTN desc, FId desc ;";
                    result = conn.Query<CabinetWaybillModel>(sql, cabinetWaybillModel).ToList();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 实预还 批量修改备注
        /// </summary>
        /// <param name="batchCabinetWaybill"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool BatchModifyCabinetWaybillRemark(BatchCabinetWaybill batchCabinetWaybill, UserSession userSession = null)
        {

            bool result = false;
            List<CabinetWaybillModel> list = new List<CabinetWaybillModel>();
            // Both a remark and at least one selected id are required before the update runs.
            if (string.IsNullOrWhiteSpace(batchCabinetWaybill.Remark))
            {
                throw new Exception("请输入备注");
            }
            if (string.IsNullOrWhiteSpace(batchCabinetWaybill.Ids))
            {
                throw new Exception("请选择修改的行");
            }

            try
            {
                string condition = " 1=1 ";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = $@" update T_SAL_CABINETWAYBILL set FREMARKS=@Remark  where  FID in @IdList ;";
                    // The ids come as comma-separated text and are trimmed; Dapper expands the
                    // list into an IN parameter list. An empty entry, as in "1,,2", stays in the
                    // list as an empty string.
                    List<string> idList = batchCabinetWaybill.Ids.Split(',').Select(x => x.Trim()).ToList();
                    int execute = conn.Execute(sql, new { Remark = batchCabinetWaybill.Remark, IdList = idList });
                    // True when at least one row received the new remark.
                    result = execute > 0;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion

    }
}
