/*
 * Writes and removes container records in a SQL Server database, forwards container cancellations
 * to a remote service over HTTP, and lists waybill volume lines still waiting to be loaded. The
 * add and delete paths each open their own connection and run all their statements in one
 * transaction. They commit, and only then call UpdateContainerStatistics with the affected waybill
 * ids. Container line rows link containers to waybills: the add path inserts them and sums them to
 * set waybill status, and the waiting-volume query subtracts them from each volume line to find
 * what is left. Cached support info supplies port, tracking and shipping method ids.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Inserts a container and its waybill lines in one transaction and remaps incoming waybill
        /// ids to local ids. It then recalculates status and weight of the affected waybills,
        /// optionally adds a tracking row, and refreshes container statistics after commit. Every
        /// failure path throws, so the caller gets either true or an exception.
        /// </summary>
        public static bool AddContainerToYH(ContainerModels containerModels)
        {
            bool result = false;
            System.Data.IDbTransaction trans = null;


            try
            {
                ContainerModel containerModel = containerModels.Container;
          
                // Blank or whitespace date strings are turned into null, so these date values
                // reach the insert as null rather than as empty text.
                if (string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate)) //预计月均可为空说
                {
                    containerModel.EstimatedArrivalDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.ExpectedDeliveryDate)) //预计月均可为空说
                {
                    containerModel.ExpectedDeliveryDate = null;
                }
                if (string.IsNullOrWhiteSpace(containerModel.StartDate)) //预计月均可为空说
                {
                    containerModel.StartDate = null;
                }



                if (string.IsNullOrWhiteSpace(containerModel.EndPortNumber))
                {
                    throw new System.Exception("推送柜子的目的国家没有");
                }
                // The destination port number is resolved through cached support info; a missing
                // entry or a non-positive Id stops the push before any database work starts.
                var supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(containerModel.EndPortNumber);
                if (supportInfoModel == null || supportInfoModel.Id == null || supportInfoModel.Id <= 0)
                {
                    throw new System.Exception("推送的运单的国家在星联没有");
                }
                var PortId = supportInfoModel.Id;
                if (PortId == null || PortId <= 0)
                {
                    throw new System.Exception("推送柜子的目的国家在星联没有");
                }

                // From here the model carries only the resolved id in EndPortId, with the number
                // already null when the insert fields are built from the model on the next step.
                containerModel.EndPortNumber = null;//（EndPortNumber:）置空  原始数据在EndPortId 中
                containerModel.EndPortId = PortId;


                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(containerModel);

                if (searchFormateModel == null) throw new System.Exception("插入内容不能为空！");

                using (System.Data.IDbConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    // Every following statement passes this transaction. If an exception escapes
                    // before Commit, the transaction is never committed, and disposing the
                    // connection at the end of the using block rolls it back.
                    trans = conn.BeginTransaction();
                    string sql = string.Format(@"insert T_SAL_CONTAINER {0}
                                                                values {1};SELECT SCOPE_IDENTITY();",
                      searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // SCOPE_IDENTITY returns the identity generated by this insert in the same
                    // scope; it becomes containerId, used by the lines, the waybill update and the
                    // tracking row.
                    var containerId = conn.QueryFirstOrDefault<int>(sql, containerModel, transaction: trans);

                    // Each incoming WayBillId (0 when null) becomes a quoted number with an "_E"
                    // suffix, so id 123 becomes '123_E' to match local waybill numbers of that
                    // form.
                    List<string> lstWaybillNumber = containerModel.WayBillCollection.Select(i => i.WayBillId.GetValueOrDefault().ToString()).ToList();
                    List<string> lstNumber = new List<string>();
                    foreach (string strNumber in lstWaybillNumber)
                    {
                        lstNumber.Add("'"+strNumber+"_E'");
                    }


                    // SUBSTRING with start 0 returns one character fewer than the length given:
                    // for '123_E' (length 5) SUBSTRING(FNUMBER,0,4) yields '123', so CustomerId
                    // holds the incoming id without its suffix.
                    sql = string.Format(
                        @"select FId Id ,FNUMBER Number,SUBSTRing(FNUMBER,0,len(FNUMBER)-1) CustomerId from T_SAL_WAYBILL where FNUmber in ({0})",
                               string.Join(",", lstNumber.ToArray()));
                    List<WayBillModel> orderNumbers = conn.Query<WayBillModel>(sql, null, transaction: trans, commandType: System.Data.CommandType.Text).ToList();

                    var existMo = new List<ContainerWaybillModel>();
                    if (orderNumbers != null && orderNumbers.Count > 0)
                    {
                        foreach (var orderNumber in orderNumbers)
                        {
                            // Each collection entry whose incoming id equals a found waybill's
                            // stripped number gets that waybill's local FId and the new container
                            // id and is collected as matched; because WayBillId is overwritten,
                            // later comparisons in this loop see the local id.
                            for (var i = 0; i < containerModel.WayBillCollection.Count; i++)
                            {
                                if (containerModel.WayBillCollection[i].WayBillId == orderNumber.CustomerId)
                                {                           
                                    containerModel.WayBillCollection[i].WayBillId = orderNumber.Id;
                                    containerModel.WayBillCollection[i].ContainerId = containerId;

                                    existMo.Add(containerModel.WayBillCollection[i]);
                                }
                            }
                        }
                    }
                    // Entries not collected as matched have no local waybill yet; their ids go
                    // into the exception message, and the container insert is discarded with the
                    // uncommitted transaction.
                    var notExistMo = containerModel.WayBillCollection.Except(existMo).ToList();
                    if (notExistMo != null && notExistMo.Count > 0)
                    {
                        var lstCommands = notExistMo.Select(i => i.WayBillId.GetValueOrDefault().ToString()).ToList();

                        throw new System.Exception(string.Format("星联运单{0}还未推送到星联，请先推送再完成装柜",string.Join(",", lstCommands.ToArray())));
                    }

                    // After the remapping above these are local waybill ids; they are kept for the
                    // statistics refresh that runs after commit.
                    List<long> waybillIds = containerModel.WayBillCollection.Select(i => i.WayBillId.GetValueOrDefault()).ToList();
                    
                    // Dapper runs this insert once per collection element, binding QTY, Volume,
                    // Weight, SerialNumber, WaybillId and ContainerId from each element's
                    // properties.
                    conn.Execute(@"insert T_SAL_CONTAINER_W (FQTY,FVOLUME,FWEIGHT,FSERIALNUMBER,FWAYBILLID,FCONTAINERID) values (@QTY,@Volume,@Weight,@SerialNumber, @WaybillId,@ContainerId);",
                          containerModel.WayBillCollection, transaction: trans);

                    // For each waybill on this container, the status compares quantity and volume
                    // summed over its lines in every container against the waybill's own totals. A
                    // waybill of quantity 10 and volume 2.0 whose lines sum to 10 and 2.0 gets the
                    // shipped text; lines summing to 6 and 1.2 give the partial text. Weight
                    // becomes the summed line weight, or 0 when there are no lines.
                    conn.Execute(@"Update t1 set  FMODIFIERID=@UserID,FMODIFYDATE=getdate(),FDELIVERYDATE=getdate(),
                                    FSTATUS= (select case  when a.cQty>=t1.FQTY and a.cVolume>=t1.FVOLUME  then '已出货' else '部分出货' end as Status 
                                    from  (select FWAYBILLID, sum(FQTY) as cQty,Convert(decimal(23,3),sum(FWeight)) as cWeight,Convert(decimal(23,3),sum(FVOLUME)) AS cVolume
                                    from T_SAL_CONTAINER_W  group by FWAYBILLID) as a where a.FWAYBILLID = t1.FID), 
                                    FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_CONTAINER_W e where e.FWAYBILLID = t1.FID),0)
                                    from T_SAL_WAYBILL t1
                                    where  FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) ",
                            new { ContainerId = containerId, UserID = 0 },
                            transaction: trans);

                    // QueryFirstOrDefault<long> returns 0 when no support info row has this
                    // number, and then no tracking row is written.
                    var TrackIdWCZG = conn.QueryFirstOrDefault<long>("select FID from T_BD_SUPPORTINFO where FNUMBER='WCZG';", null, transaction: trans);
                    if(TrackIdWCZG > 0)
                    {
                        string containTrackSql = @"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values(@ContainerId,@TrackId,@UserID,getdate());";
                        // With a LoadingDate, the tracking row takes it as its creation time. The
                        // container's FNEWTRACK is then set to the name of its latest tracking
                        // entry plus that entry's time in style 120 (yyyy-mm-dd hh:mi:ss). Without
                        // one, the row gets the current time and FNEWTRACK is left unchanged.
                        if (!string.IsNullOrWhiteSpace(containerModel.LoadingDate))
                        {
                            containTrackSql = @"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values(@ContainerId,@TrackId,@UserID,@LoadingDate); ";

                            // containerId is an int written straight into the statement text,
                            // limiting the FNEWTRACK update to this container.
                            containTrackSql += string.Format(@"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID ={0};", containerId);
                        }
                        conn.Execute(containTrackSql,
                            new
                            {
                                ContainerId = containerId,
                                TrackId = TrackIdWCZG,
                                UserID = 0,
                                LoadingDate = containerModel.LoadingDate,
                            },
                           transaction: trans);

                    }
                    
                    // The statistics refresh runs after commit and outside the transaction, so if
                    // it throws, the container is already saved while the caller still receives
                    // the exception.
                    trans.Commit();

                    UpdateContainerStatistics(waybillIds);

                    result = true;
                }

            }
            catch (System.Exception e)
            {
                throw e;
            }
            return result;
        }


        /// <summary>
        /// Posts the container with its token as JSON to the remote delete endpoint, then maps a
        /// response code of "0" to Success and anything else to Fail with the remote msg. HTTP or
        /// parsing failures are not caught and propagate to the caller.
        /// </summary>
        public static HttpResponseModel CancelLoadingToYH(ContainerModel containerModel)
        {
            HttpResponseModel httpResponseModel = new HttpResponseModel();
            string url = "https://api.partner.example/api/Container/DeleteContainerToYH";
            string codeType = "application/json";
            var httpModel = new { Token = containerModel.Token, Container = containerModel };

            string content = JsonConvert.SerializeObject(httpModel);
            string response_data = CommonFun.HttpPostData(url, content, System.Text.Encoding.UTF8, codeType);
            // The response is read as a generic JObject, and only its code and msg values are
            // used.
            JObject jObject = JsonConvert.DeserializeObject<JObject>(response_data);

            if (!string.IsNullOrWhiteSpace(jObject.Value<string>("code")) && jObject.Value<string>("code") == "0")
            {
                httpResponseModel.code = HttpResponseCode.Success;
            }
            else
            {
                httpResponseModel.code = HttpResponseCode.Fail;
                httpResponseModel.msg = jObject.Value<string>("msg");
            }

            // Logging works on a re-parsed copy of the request in which every property named
            // Token, at any depth, becomes "***"; this covers the top-level token and one inside
            // the serialized container.
            JObject logContent = JObject.Parse(content);
            foreach (JProperty tokenProperty in logContent.Descendants().OfType<JProperty>().Where(p => p.Name == "Token").ToList())
            {
                tokenProperty.Value = "***";
            }

            // The raw and the re-serialized response are logged at Error level for every call,
            // whether it succeeded or failed.
            logger.Error(string.Format("星联返回数据{0},参数：{1}", (response_data + ",解析后" + JsonConvert.SerializeObject(jObject)), logContent.ToString(Formatting.None)));

           

            return httpResponseModel;
        }


        /// <summary>
        /// 删除星联推送来的柜子
        /// </summary>
        public static bool DeleteContainerToYH(ContainerModels containerModels)
        {
            // Deletes the container with the given inside number together with its lines and
            // tracking rows, and returns the linked waybills to WaitSip status. It then refreshes
            // statistics after commit and returns true, or throws.
            bool result = false;
            System.Data.IDbTransaction trans = null;
            try
            {
                ContainerModel containerModel = containerModels.Container;

                if (containerModel == null || string.IsNullOrWhiteSpace(containerModel.InsideNO)) throw new System.Exception("删除内容不能为空！");

                using (System.Data.IDbConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == System.Data.ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    string sql = string.Format(@"select t1.FId from T_SAL_CONTAINER t1 where  t1.FInsideNO = @InsideNO  ");
                    // The id is read as a string; when no container has this inside number it is
                    // null, which leads to the exception below; if several share the number, only
                    // the first row is used.
                    var id = conn.QueryFirstOrDefault<string>(sql, new { InsideNO = containerModel.InsideNO }, trans);

                    if (string.IsNullOrWhiteSpace(id))
                    {
                        throw new System.Exception(string.Format("星联未找到内部柜号为{0}的柜子",
                            containerModel.InsideNO));
                    }


                    // Waybill ids are collected before the lines are deleted, because the
                    // statistics refresh after commit needs them and the lines are gone by then.
                    sql = string.Format(@"select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID = @Id ");
                    List<long> waybillIds = conn.Query<long>(sql, new { Id = id }, transaction: trans).ToList();

                    

                    // This must run before T_SAL_CONTAINER_W is cleared, because its subquery
                    // finds the waybills through those lines. The status is set outright to
                    // WaitSip and the delivery date is cleared, rather than being recomputed from
                    // lines in other containers.
                    int res1 = conn.Execute(@"Update T_SAL_WAYBILL set FSTATUS=@Status, FMODIFIERID=@UserID,FMODIFYDATE=getdate(),FDELIVERYDATE=null  
                                        where  FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId)",
                           new { Status = WayBillStatus.WaitSip, ContainerId = id, UserID = 0 },
                           transaction: trans);

                    // One batch inside the transaction deletes the container header, its lines and
                    // its tracking rows.
                    sql = string.Format(@"delete T_SAL_CONTAINER  where FID = @Id;delete T_SAL_CONTAINER_W  where FCONTAINERID = @Id;delete T_SAL_CONTAINER_T  where FCONTAINERID = @Id;");
                    int res = conn.Execute(sql, new { Id = id },
                        transaction: trans);

                    // The inside number and the full serialized model are logged at Error level
                    // before commit, so the entry exists even if the commit then fails.
                    logger.Error(string.Format("删除ENT推送的柜子{0},参数：{1}",
                        containerModel.InsideNO, JsonConvert.SerializeObject(containerModel)));
                        
                    trans.Commit();

                    UpdateContainerStatistics(waybillIds);

                    result = true;
                }

            }
            catch (System.Exception e)
            {
                throw e;
            }
            return result;
        }

       

        /// <summary>
        /// 运单生成柜子中的待装柜运单
        /// </summary>
        public static List<V_WayBillModel> QueryWaitShipWayBillVolume(V_WayBillModel v_WayBillModel, UserSession userSession = null)
        {
            // Builds a WHERE clause from the model's filters and the user session, then either
            // returns count SQL text or runs the list query of waybill volume lines with quantity
            // still left to load. The model is changed on the way: several filter properties are
            // nulled and Keywords is wrapped in %.
            List<V_WayBillModel> result = new List<V_WayBillModel>();
            try
            {
                // The shipping method number is never applied as a filter; the shipping method
                // restriction comes from the default methods further down.
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.ShippingMethodNumber))
                {
                    v_WayBillModel.ShippingMethodNumber = null;
                }
                // CompanyIds, BatchMarks and Status are moved into locals and nulled on the model
                // before it is formatted into query fields, and are applied below as IN clauses
                // instead.
                string multiCompanyIds = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.CompanyIds))
                {
                    multiCompanyIds = v_WayBillModel.CompanyIds;
                    v_WayBillModel.CompanyIds = null;
                }

                string langNO = "";

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BatchMarks))
                {
                    // Batch marks arrive one per line; turning newlines into commas lets them use
                    // the same comma-to-IN-list conversion as the status filter.
                    langNO = v_WayBillModel.BatchMarks.Replace('\n', ',');
                    v_WayBillModel.BatchMarks = null;
                }

                string status = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Status))
                {
                    status = v_WayBillModel.Status;
                    v_WayBillModel.Status = null;
                }

                SearchFormateModel formate = CommonFunctionHelper.GetSearchFormate(v_WayBillModel);
                string strWhere = "1=1 ";

                // When PKField is set, only the id filter is added and QueryField is ignored.
                // Otherwise each condition is prefixed with the t1 alias: a QueryField of
                // "Number=@Number and PortId=@PortId" becomes " and t1.fNumber=@Number  and
                // t1.FPortId=@PortId".
                if (!string.IsNullOrWhiteSpace(formate.PKField))
                {
                    strWhere += string.Format(" and t1.fId=@Id");
                }
                else
                if (!string.IsNullOrWhiteSpace(formate.QueryField))
                    strWhere += " and t1.f" + formate.QueryField.Replace("and ", "  and t1.F");

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // BegEndDate must contain " - ", or begEndDate[1] throws
                    // IndexOutOfRangeException. The two DATEDIFF tests keep waybills created on or
                    // after the start day and on or before the end day, both inclusive at day
                    // level.
                    string[] begEndDate = v_WayBillModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    strWhere += string.Format(" and DATEDIFF(dd,t1.fCreateDate,'{0}')<=0 and DATEDIFF(dd,t1.fCreateDate,'{1}')>=0 ",
                        begEndDate[0].Replace("'", "''"), begEndDate[1].Replace("'", "''"));
                }
                
                

                //公司
                if (!string.IsNullOrWhiteSpace(multiCompanyIds))
                {
                    // Only trimmed, non-empty, all-digit pieces are kept, so " 12, ab,7 " gives
                    // "12,7"; when none survive, DefaultIfEmpty gives "0" and the clause becomes
                    // in (0).
                    string companyIds = string.Join(",", multiCompanyIds.Split(',').Select(s => s.Trim())
                        .Where(s => s.Length > 0 && s.All(char.IsDigit)).DefaultIfEmpty("0"));
                    strWhere += string.Format(" and t1.fCompanyId in ({0}) ", companyIds);
                }

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The keyword is wrapped in % for a contains match against customer name,
                    // waybill number and marks, with single quotes doubled because it is embedded
                    // in the SQL text; the model keeps the wrapped value.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    string keywords = v_WayBillModel.Keywords.Replace("'", "''");
                    strWhere += " and (t2.FName like '" + keywords + "' or t1.fNumber like '" + keywords
                      + "' or t1.fMarks like '" + keywords +  "' )";
                }


                if (!string.IsNullOrWhiteSpace(status))
                {
                    // A comma list becomes a quoted IN list, so "A,B" gives ('A','B'); the batch
                    // marks filter below is built the same way.
                    strWhere += string.Format(" and t1.fStatus in ('{0}') ", status.Replace("'", "''").Replace(",", "','"));
                }

                if (!string.IsNullOrWhiteSpace(langNO))
                {
                    strWhere += string.Format(" and t1.fMarks in ('{0}') ", langNO.Replace("'", "''").Replace(",", "','"));
                }
                

                //添加对当前用户可查询的权限过滤  不能查看   没有的  不能查看的
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // AllCountry and AllCompany are inserted as given, so each must already be a
                    // comma-separated id list usable inside IN ( ).
                    strWhere += string.Format(" and t1.fPortId in ({0}) ", userSession.AllCountry);
                }
                //添加对当前用户可查询的权限过滤  不能查看   没有的  不能查看的
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany))
                {
                    strWhere += string.Format(" and t1.fCompanyId in ({0}) ", userSession.AllCompany);
                }

   

                // strWhere is passed by ref, so GetDefaultProcessStatus can append conditions for
                // the given FormNO.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref strWhere);

                var lstShippingMethod = CommonCache.GetSupportInfoByNumber("YSFS");
                // Only shipping methods from the YSFS support list flagged IsDefault "1" are
                // allowed, with a null Id counted as 0; if none is flagged, no shipping method
                // restriction is added.
                var shippingMethodIds = lstShippingMethod.Where(i=>i.IsDefault == "1").Select(i=>i.Id.GetValueOrDefault()).ToList();
                if (shippingMethodIds.Count > 0)
                {
                    strWhere += string.Format(" and t1.fShippingMethodId in ({0}) ", string.Join(",", shippingMethodIds.ToArray()));
                }


                // These replacements rewrite the "a." alias and a bare SHIPPINGMETHODID to the t1
                // alias. Replace is case-sensitive, so the "t1.fShippingMethodId" added above is
                // not matched by the second one.
                strWhere = strWhere.Replace("a.", "t1.f");
                strWhere = strWhere.Replace("SHIPPINGMETHODID", "t1.fSHIPPINGMETHODID");


                // In "count" mode no database call is made. The result is a single model whose
                // platform holds count SQL text, with FormNO (quotes doubled) as the FormNumber
                // literal. It counts volume lines with quantity or volume left, or with no
                // container line at all, since IsEstimated is null only when the left join finds
                // none.
                if (v_WayBillModel.platform == "count")
                {
                    V_WayBillModel vw = new V_WayBillModel();
                    vw.platform = string.Format(@"select '{1}' as FormNumber, count(1) as CountStatus from T_SAL_WAYBILL t1
left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
left join T_BD_CHANNEL_SUPPLIER t7 on t1.FCHANNELSUPPLIERID=t7.FID  
left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
left join T_BD_STAFF t20 on t1.FMODIFIERID=t20.FID 
left join  T_BD_WAREHOUSE t23 on t23.fid=t1.fSTOCKID
left join V_BD_SupportInfo c on t1.FPortId=c.Id  
left join T_SAL_WAYBILL_FEE e on e.FWAYBILLID=t1.FId and e.FCUstomerId<1000000   

left join T_SAL_WAYBILL_V v on v.FWAYBILLId=t1.fId 
                                                   
                                                    left join (select FWAYBILLID,FVOLUMEID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID,FVOLUMEID) as d
                                                    on t1.fId=d.FWAYBILLID and d.FVOLUMEID=v.FID  where  ((v.FQTY - (isnull(d.cQty, 0)) > 0 or v.FVolume - (isnull(d.cVolume, 0)) > 0) or 
                                                    (isnull(d.IsEstimated,'')='' and (v.FQTY - (isnull(d.cQty, 0)) <= 0 or v.FVolume - (isnull(d.cVolume, 0)) <= 0) ))
                                                    
                                                    and  {0} ", strWhere, (v_WayBillModel.FormNO ?? "").Replace("'", "''"));

                    result.Add(vw);
                    return result;
                }

                using (System.Data.SqlClient.SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Each row is a waybill volume line v, joined to d, which sums container lines
                    // per waybill and volume line. QTY, Weight and Volume are remainders: v.FQTY
                    // 10 with 4 loaded gives QTY 6, and volume 1.5 with 0.5 loaded gives 1.000 at
                    // three decimals. Rows need quantity left above zero, a volume line remark
                    // other than the loaded text, and a non-agent fee customer type.
                    string sql = string.Format(@"select case when isnull(FSTORAGEDATE,'')='' then CONVERT(nvarchar,t1.FCREATEDATE,20) else CONVERT(nvarchar,t1.FSTORAGEDATE,20) end as StorageDate, t1.FID as Id,t1.FNUMBER as Number,t1.FREMARKS as Remarks,t2.FNumber as CustomerNumber,t5.FNAME as GoodsNatureName,t2.FName as CustomerName,t1.FGOODSNATUREID as GoodsNatureId,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate,t1.FTRACKNO as TrackNo,t1.FORDERTYPE AS OrderType,t1.FPORTID as PortId ,t8.FName as SalerName,t1.FSALERID as SalerId,t16.FID as FeeId, t1.FCOMBINENO AS CombineNO,isnull(t1.FREALCUSTOMERID, t1.FCUSTOMERID) as CustomerId,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t1.FISCOMBINE as IsCombine,t1.FCHANNELSUPPLIERID as ChannelSupplierId,t1.FCUSTOMERVOLUME as CustomerVolume
, t1.FSTOCKID STOCKID,t23.FNAME STOCKNAME


,t6.FNUMBER as ShippingChannelNumber,t16.FWRITEOFFSTATUS as WriteOffStatus,t16.FWRITEOFFAMOUNT as WriteOffAmount,t16.FFREIGHT as Freight,t16.FTAX as Tax,t16.FEXTRASAMOUNT as ExtrasAmount,t16.FDELIVERYCHARGE as DeliveryCharge
,t16.FPACKINGCHARGE as PackingCharge,t16.FSPECIALOPERATIONFEE as SpecialOperationFee,t16.FPAYCHARGE as PayCharge
,t16.FTOTALAMOUNT as TotalAmount,t7.FREMARK  as ChannelRemark,t16.FUNITPRICE as UnitPrice,t16.FPREFERENTIALAMOUNT as  PreferentialAmount,t16.FChargeVolume as ChargeVolume,CONVERT(nvarchar,t1.FPACKEDDATE,20) as PackedDate,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees 
,t1.FPSREMARKS as PsRemarks,t1.FBILLREMARKS as BillRemarks


,v.FVolume as TotalVolume,v.FQty as TotalQty,v.FID as VolumeId,
                                                    (v.FQTY-(isnull(d.cQty,0))) as QTY,Convert(decimal(23,3),(v.FWeight-(isnull(d.cWeight,0)))) as Weight,Convert(decimal(23,3),(v.FVolume-(isnull(d.cVolume,0)))) as Volume
                                                    ,v.FGoodsName GoodsName
                                                   ,c.Name as PortName
                                                                                                               
                                                 
                                                  ,d.IsEstimated,e.fPaymentStatus PaymentStatus
                                                    from T_SAL_WAYBILL t1
left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
left join T_BD_CHANNEL_SUPPLIER t7 on t1.FCHANNELSUPPLIERID=t7.FID  
left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
left join T_BD_STAFF t20 on t1.FMODIFIERID=t20.FID 
left join  T_BD_WAREHOUSE t23 on t23.fid=t1.fSTOCKID
left join T_SAL_WAYBILL_V v on v.FWAYBILLId=t1.fId 
left join V_BD_SupportInfo c on t1.FPortId=c.Id  
left join T_SAL_WAYBILL_FEE e on e.FWAYBILLID=t1.FId and e.FCUstomerId<1000000  
-- left join (select FPAYMENTSTATUS as PaymentStatus,FWAYBILLID,FCUstomerId from  T_SAL_WAYBILL_FEE) e 
left join (select FWAYBILLID,FVOLUMEID,sum(FQTY) as cQty,sum(FWeight)as cWeight,sum(FVOLUME) AS cVolume,
                                                    case FWAYBILLID when null then '' else '已预装柜' end as IsEstimated from T_SAL_CONTAINER_W  group by FWAYBILLID,FVOLUMEID) as d
                                                    on t1.FId=d.FWAYBILLID and d.FVOLUMEID=v.FID  where   (v.FQTY - (isnull(d.cQty, 0)) > 0 ) and isnull(v.FREMARKs,'')<>'已装柜' and isnull(t16.FCUSTOMERTYPE,'')<>'agent' 
                                                    
                                                    and {0}  order by t1.FCreateDate ,t1.FMarks desc, t1.FId desc;", strWhere);
                    // The model itself is the Dapper parameter object, supplying @Id and any
                    // values referenced by the QueryField conditions.
                    result = conn.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                
                    // The full SQL text is logged at Info level after the query has run.
                    logger.Info(sql);
                }

            }
            catch (System.Exception e)
            {
                // Any failure propagates to the caller, so no partial list is ever returned.
                throw e;
            }
            return result;
        }

    }
}
