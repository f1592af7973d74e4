/*
 * Moves waybills through parcel consolidation and picking or packing states, each in its own
 * SqlConnection and transaction. SeaBigParcelAdditional copies the detail rows of small-parcel
 * waybills onto an existing big-parcel waybill, recomputes its totals and marks the small parcels
 * as combined. CompletePicking marks one arrival express of a waybill as packed and advances the
 * waybill once none of its express records remain unpacked. FinishPacking packs every express
 * record of a waybill at once. Each method writes its operation log inside the transaction before
 * committing; an exception leaves the transaction uncommitted, and disposing the connection
 * discards its changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
      

        #region 大包运单追加

        /// <summary>
        /// Appends the small parcels whose ids are in ExpressCollection to the big parcel whose
        /// number is wayBillModel.Number. It never returns false: the guards below ensure at least
        /// one id, so it either commits and returns true or throws.
        /// </summary>
        public static bool SeaBigParcelAdditional(Model.WayBillModel wayBillModel, UserSession userSession)
        {
            bool flag = false;
            IDbTransaction transaction = null;
            try
            {
                #region 基本检查


                // The input checks run before any connection is opened, so rejected input costs no
                // database round trip.
                if (wayBillModel == null) throw new Exception("插入内容不能为空！");

                if (string.IsNullOrWhiteSpace(wayBillModel.Number))
                {
                    throw new Exception("没有追加的大包的单号，不允许追加！");
                }
                if (wayBillModel.ExpressCollection == null || wayBillModel.ExpressCollection.Count == 0)
                {
                    throw new Exception("没有小包数据，不允许追加！");
                }
                #endregion

                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == System.Data.ConnectionState.Closed) connection.Open();
                    // Every query and update below passes this transaction, so the copies, the
                    // total updates, the status change and the log commit or vanish together.
                    transaction = connection.BeginTransaction();
                    //查询需要追加的运单ID
                    var itemsIds = wayBillModel.ExpressCollection.Select(i => i.Id.GetValueOrDefault()).Distinct().ToList();
                    //查询这些运单的基本信息
                    var sql = $"select ID as Id,Number as Number,ShippingMethodNumber,GoodsName  from V_SAL_WAYBILL  where ID in @Ids and STATUS=@Status";
                    // Dapper expands the Ids list into an IN list. A null Id becomes 0 through
                    // GetValueOrDefault, matches no waybill and is then reported as not found.
                    // Only waybills in WaitCabinet status qualify here.
                    var list = connection.Query<Model.V_WayBillModel>(sql, new { Ids = itemsIds, Status = WayBillStatus.WaitCabinet }, transaction).ToList();
                    //特殊处理
                    if (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "zentano" || userSession.LoginCompany == "eltalin")
                    {
                        //查询这些运单的基本信息
                        sql = $"select ID as Id,Number as Number,ShippingMethodNumber,GoodsName from V_SAL_WAYBILL  where ID in @Ids ";
                        // For three specific login companies the status filter is dropped, so any
                        // existing waybill with a listed id qualifies whatever its status.
                        list = connection.Query<Model.V_WayBillModel>(sql, new { Ids = itemsIds }, transaction).ToList();

                    }
                    // The ids actually found are kept to compute the missing ones below.
                    var ids = list.Select(i => i.Id.GetValueOrDefault()).ToList();
                    //做检查
                    //作小包不存在的检查
                    var notFinds = itemsIds.Except(ids).ToList(); //差集，就是不存在的小包运单
                    // Example: requested ids {5,7,9} with rows found for {5,9} gives notFinds {7},
                    // and the whole call fails with nothing written.
                    if (notFinds != null && notFinds.Count > 0)
                    {
                        throw new Exception($"小包运单{string.Join(",", notFinds)}不属于待转大包！");
                    }


                    var type = WaybillType.SeaBigParcel;
                    // The big-parcel type is taken from the first returned row only. That row
                    // exists because every requested id was found and at least one id was
                    // requested.
                    if (list[0].ShippingMethodNumber == "LYXB") //是 陆运大包
                    {
                        type = WaybillType.LandBigParcel;
                    }
                    //查找大包运单的基本信息
                    var sql3 = $"select Id as Id, GoodsName from V_SAL_WAYBILL where ISCOMBINE=1 and ShippingMethodNumber=@BigParcel and NUmber=@Number";

                    // The big parcel must have ISCOMBINE=1 and a shipping method number equal to
                    // the chosen type, and is matched by the trimmed number. Its GoodsName is read
                    // so it can be merged below.
                    var bigParcelModel = connection.QueryFirstOrDefault<V_WayBillModel>(sql3, new { Number = wayBillModel.Number.ToString().Trim(), BigParcel = type }, transaction);
                    if (bigParcelModel == null || bigParcelModel.Id == null || bigParcelModel.Id < 1)
                    {
                        throw new Exception($"没有找到相应的大包单号{wayBillModel.Number.ToString()}！");
                    }
                    // This id is the target of every copied row, the CombineNO of the small
                    // parcels and the BillId of the log.
                    var BigWayBillId = bigParcelModel.Id;
                    // Always true, since itemsIds holds at least one id. The three inserts copy
                    // the V, D and E detail rows of every small parcel under the big parcel id. V
                    // rows keep the small waybill id in FWAYBILLNUMBER and E rows keep it in
                    // FXBWAYBILLID, which links each copy back to its source.
                    if (itemsIds.Count > 0)
                    {
                        //插入大包的货物明细
                        connection.Execute(@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FWAYBILLNUMBER,FEXPRESSNUMBER)
                                                        select @WayBillId, FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FWAYBILLID,FEXPRESSNUMBER from T_SAL_WAYBILL_V where FWAYBILLID in @Ids;",
                                     new { WayBillId = BigWayBillId, Ids = itemsIds }, transaction);
                        //插入大包的调配明细
                        connection.Execute(@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT)
                                                        select @WayBillId,FDECLARENAME,FQTY,FPRICE,FAMOUNT from T_SAL_WAYBILL_D where FWAYBILLID in @Ids;", new { WayBillId = BigWayBillId, Ids = itemsIds }, transaction);
                        //插入大包认小包
                        connection.Execute(@"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID,FXBWAYBILLID)
                                                        select @WayBillId,FEXPRESSID,FWAYBILLID from T_SAL_WAYBILL_E where FWAYBILLID in @Ids;", new { WayBillId = BigWayBillId, Ids = itemsIds }, transaction);
                        //查询追加小包的货物名
                        var goodName = list.Select(s => s.GoodsName).Distinct().ToList();
                        // The merged goods name of the small parcels and the big parcel, written
                        // to the big parcel only when it is non-blank.
                        string GoodsName = "";
                        // The list always has entries because list is non-empty. Null names are
                        // kept, and string.Join turns them into empty segments.
                        if (goodName != null && goodName.Count > 0)
                        {
                            //append原货物名称
                            if (!string.IsNullOrWhiteSpace(bigParcelModel.GoodsName))
                            {
                                // The existing big-parcel name goes last. Example: small names
                                // "Shoes","Bags" and big name "Toys" give "Shoes,Bags,Toys".
                                // Distinct ran before this Add, so a name shared by a small parcel
                                // and the big parcel appears twice.
                                goodName.Add(bigParcelModel.GoodsName);
                            }
                            GoodsName = string.Join(",", goodName.ToArray());
                            // The maximum stored length of the merged name is 200 characters by
                            // default.
                            var length = 200;
                            switch (userSession.LoginCompany)
                            {
                                // One login company gets a 500-character limit instead.
                                case "obredex"://诚邦有特殊的需求
                                    length = 500;
                                    break;
                               


                            }
                            // A name of exactly the limit passes through unchanged by the
                            // Substring. A 230-character name with limit 200 keeps its first 200
                            // characters.
                            if (GoodsName.Length >= length)
                            {
                                GoodsName = GoodsName.Substring(0, length);
                            }
                        }

                        //特殊处理
                        var otherSet = "";
                        // The FGoodsName assignment is spliced into the UPDATE only when a name
                        // exists, so a blank result never overwrites the stored name.
                        if (!string.IsNullOrWhiteSpace(GoodsName))
                        {
                            otherSet = $@",FGoodsName=@GoodsName";
                        }
                        // Totals are recomputed from all V rows of the big parcel, both earlier
                        // and newly copied, and ISNULL gives 0 when none exist. For these three
                        // login companies a full-volume row counts as 1 piece. Example: rows with
                        // FQTY 3 (full volume) and 2 give 3 here but 5 in the other branch. After
                        // this the small parcels are set to Combine with FCOMBINENO set to the big
                        // parcel id.
                        if (userSession.LoginCompany == "lanrerio" || userSession.LoginCompany == "obmedor" || userSession.LoginCompany == "branetix")
                        {
                            //更新大包的件数和体积和重量
                            connection.Execute($@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        {otherSet}         
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = BigWayBillId, GoodsName = GoodsName }, transaction);

                        }
                        else
                        {
                            //更新大包的件数和体积和重量
                            connection.Execute($@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        {otherSet}             
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = BigWayBillId, GoodsName = GoodsName }, transaction);

                        }
                        //更新小包的状态
                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            //更改运单状态为【已组合】，设置【合单单号】为大包的运单号
                            connection.Execute("update T_SAL_WAYBILL set FSTATUS=@Status,FCOMBINENO=@CombineNO where FID in @Ids;", new { Status = Model.WayBillStatus.Combine, Ids = itemsIds, CombineNO = BigWayBillId }, transaction);
                        }

                        // The log is recorded against the big parcel, lists every appended
                        // small-parcel id and stores the whole input model as JSON.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = wayBillModel.CreaterId,
                            BillId = BigWayBillId, //大包的Id
                            TableName = DBTableName.WAYBILL,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = OperationLogType.Additional,
                            Contents = $"大包运单{BigWayBillId}追加小包{string.Join(",", itemsIds.ToArray())}",
                            JsonData = JsonConvert.SerializeObject(wayBillModel)
                        }, connection, transaction);

                        // Commit comes before the statistics refresh, which therefore does not run
                        // inside this transaction.
                        transaction.Commit();

                        // If the refresh throws, the append is already committed, yet the
                        // exception still reaches the caller.
                        UpdateWayBillStatistics(Convert.ToInt64(BigWayBillId));


                        // Reached only after commit and refresh.
                        flag = true;
                    }
                }


            }
            catch (Exception ex)
            { throw ex; }
            return flag;
        }



        #endregion

       

        #region 拣货完成

        /// <summary>
        /// Marks one arrival express record of the given waybill, matched by ExpressNO, as
        /// FinishPacking. Once the waybill has no unpacked express records left, it also advances
        /// the waybill status and stamps the packed date and picker.
        /// </summary>
        public static bool CompletePicking(UserSession userSession, BatchSearchById batchSearchById)
        {
            bool flag = false;
            IDbTransaction transaction = null;
            try
            {
                #region 基本检查
                // Both the waybill id and the express number are required, because the lookup and
                // update match on both.
                if (String.IsNullOrWhiteSpace(batchSearchById.Id))
                {
                    throw new Exception("Id 不允许为空！");
                }
                if (String.IsNullOrWhiteSpace(batchSearchById.ExpressNO))
                {
                    throw new Exception("快递单号不允许为空！");
                }


                #endregion

                #region 更改快递公司状态



                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == System.Data.ConnectionState.Closed) connection.Open();
                    transaction = connection.BeginTransaction();




                    var sql = @"select FId from T_SAL_DELIVERYEXPRESS where FExpressNO=@ExpressNO and 
                                                            FID in (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID =@Id) and FSTATUS not in (@Status,@FinishPacking) ;";
                    // The eligible rows are those with this express number, linked to the waybill
                    // through T_SAL_WAYBILL_E, whose status is neither Waitstock nor
                    // FinishPacking. No match means the express is not yet in stock or is already
                    // packed. FIds come back as strings, and the first one is used as the log
                    // BillId.
                    var list = connection.Query<string>(sql, new { ExpressNO = batchSearchById.ExpressNO, Id = batchSearchById.Id, Status = Model.ExpressStatus.Waitstock, FinishPacking = Model.ExpressStatus.FinishPacking }, transaction).ToList();
                    if (list == null || list.Count == 0)
                    {
                        throw new Exception($@"对应的快递单号未入库或已拣货，请核查！传入的ExpressNO:{batchSearchById.ExpressNO},运单id ：{batchSearchById.Id}");
                    }

                    // The update matches the express number within this waybill only, so rows with
                    // the same number under other waybills keep their status.
                    var affectedCount = connection.Execute(@"update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status,FPACKINGUSERID=@UserId,FPACKINGDATE=GETDATE()
                                                , FMODIFIERID =@UserId, FMODIFYDATE = GETDATE()
                                                where FExpressNO=@ExpressNO and FID in (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID =@Id);", new { Status = Model.ExpressStatus.FinishPacking, UserId = userSession.UserId, ExpressNO = batchSearchById.ExpressNO, Id = batchSearchById.Id }, transaction);
                      
                    #region 写操作日志表
                    // The express-level log is attached to the first matched express row,
                    // converted to Int32.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt32(list[0]),
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = OperationLogType.Picking,
                        Contents = $"到货快递{batchSearchById.ExpressNO}拣货成功",
                        JsonData = JsonConvert.SerializeObject(batchSearchById)
                    }, connection, transaction);
                    #endregion

                    #endregion

                    #region 如果所有的快递公司都打包完成，就更改运单状态为【待测量】,并更新打包时间和拣货人

                    // Stays InProcess while any express record of the waybill is still unpacked.
                    string wayBillStatus = Model.WayBillStatus.InProcess;
                    string OtherSet = "";//其他设置赋值
                    //先判断是否所有的打包公司都完成了，
                    var sql1 = $"select count(FID) from T_SAL_DELIVERYEXPRESS where  FID in (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID =@Id) and FSTATUS<>@Status ";
                    // Counts the waybill's express rows that are not FinishPacking. The count runs
                    // after the update in the same transaction, so it already reflects this
                    // express. Example: three express rows, two packed earlier and this one packed
                    // now, gives 0.
                    var count = connection.QueryFirstOrDefault<int>(sql1, new { Id = batchSearchById.Id, Status = ExpressStatus.FinishPacking }, transaction);
                     //查询是自提还是送货
                    var sql2 = "select ShippingMethodNumber,CompanyID from V_SAL_WAYBILL where Id=" + Convert.ToInt64(batchSearchById.Id) + ";";
                    // Runs through SqlHelper without this transaction. If the view has no row for
                    // the id, Rows[0] throws and nothing is committed.
                    DataRow rows = ToolClass.SqlHelper.Query(sql2).Tables[0].Rows[0];
                    string companyId = rows["CompanyID"].ToString();
                    // Equivalent to count == 0, meaning every express record of the waybill is
                    // packed.
                    if (!(count > 0))    //全部打包完成时
                    {
                        var shippingMethod = rows["ShippingMethodNumber"].ToString();
                        // Example: method "XB" for most companies gives WaitCabinet, and for three
                        // companies WaitSip. Any other method gives WaitSip, or WaitMeasured for
                        // three other companies. "TXB" follows the "XB" path only for one login
                        // company.
                        if (shippingMethod == "XB" || ( shippingMethod == "TXB" && userSession.LoginCompany == "obredex") )
                        {
                            wayBillStatus = Model.WayBillStatus.WaitCabinet;
                            if (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "zentano" || userSession.LoginCompany == "eltalin")
                            {
                                wayBillStatus = Model.WayBillStatus.WaitSip;
                            }
                        }
                        else
                        {
                            wayBillStatus = Model.WayBillStatus.WaitSip;
                            if (userSession.LoginCompany == "melbenia" || userSession.LoginCompany == "taltefen" || userSession.LoginCompany == "syterex")//扬城有特殊要求，测量后收费，
                            {
                                wayBillStatus = Model.WayBillStatus.WaitMeasured;
                            }
                        }
                        // The packed date and picker are stamped only when the last express is
                        // packed. Earlier picks update just the modifier fields.
                        OtherSet = ",FPACKEDDATE=GETDATE(),FPICKERID=@ModifierId";

                    }
                    //第一个判断如果是修改蓝翼常规出库的status状态,
                    if (userSession.LoginCompany == "jalvera" && companyId == "53") { 

                    }
                    else
                    {
                        // The status is concatenated into the SET clause as a literal. For one
                        // login company with CompanyID "53" no status is set, and only the
                        // modifier fields and, when complete, the packed fields change.
                        OtherSet = OtherSet + ",FSTATUS='"+wayBillStatus+"'";
                    }
                    //更新运单的表
                    connection.Execute($@"update T_SAL_WAYBILL set FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE(){OtherSet} where FID=@Id;", new { Status = wayBillStatus, ModifierId = userSession.UserId, Id = batchSearchById.Id }, transaction);


                    #region 写操作日志表
                    // A second log entry records the same pick against the waybill itself.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt32(batchSearchById.Id),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = OperationLogType.Picking,
                        Contents = $"运单{batchSearchById.Id}到货快递{batchSearchById.ExpressNO}拣货成功",
                        JsonData = JsonConvert.SerializeObject(batchSearchById)
                    }, connection, transaction);
                    #endregion

                    #endregion

                    // Both updates and both logs become visible together here.
                    transaction.Commit();

                    flag = true;
                }


            }
            catch (Exception ex)
            { throw ex; }
            // True after commit. Every failure path throws instead.
            return flag;
        }
        #endregion

        #region 打包完成

        /// <summary>
        /// Packs a whole waybill in one step. It sets the waybill status, stamps the packed date
        /// and picker, and marks every linked express record FinishPacking, whatever state each
        /// record was in.
        /// </summary>
        public static bool FinishPacking(UserSession userSession, BatchSearchById batchSearchById)
        {
            bool flag = false;
            IDbTransaction transaction = null;
            try
            {
                #region 基本检查
                // Only the waybill id is needed, because every express record of the waybill is
                // updated.
                if (String.IsNullOrWhiteSpace(batchSearchById.Id))
                {
                    throw new Exception("Id 不允许为空！");
                }
               

                #endregion

                using (var connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == System.Data.ConnectionState.Closed) connection.Open();
                    transaction = connection.BeginTransaction();




                    var sql = @"select FID from T_SAL_WAYBILL where FID=@Id;";
                    // The existence check reads through the transaction, so a missing waybill
                    // throws before anything is written.
                    var list = connection.Query<string>(sql, new { Id = batchSearchById.Id }, transaction).ToList();
                    if (list == null || list.Count == 0)
                    {
                        throw new Exception($@"对应的运单不存在，请核查！传入的Id:{batchSearchById.Id}");
                    }

                    #region 更改运单状态
                    //更新运单的表
                    string wayBillStatus = Model.WayBillStatus.WaitSip;
                    // WaitSip is the default and WaitMeasured applies for three login companies.
                    // The shipping-method check below runs afterwards and overrides both. Example:
                    // one of these three companies with method "XB" ends at WaitCabinet.
                    if (userSession.LoginCompany == "melbenia" || userSession.LoginCompany == "taltefen" || userSession.LoginCompany == "syterex")//扬城有特殊要求，测量后收费，
                    {
                        wayBillStatus = Model.WayBillStatus.WaitMeasured;
                    }

                    //查询是自提还是送货
                    var sql2 = "select ShippingMethodNumber,CompanyID from V_SAL_WAYBILL where Id=" + Convert.ToInt64(batchSearchById.Id) + ";";
                    // Same lookup as in CompletePicking, run outside this transaction. A missing
                    // view row throws at Rows[0].
                    DataRow rows = ToolClass.SqlHelper.Query(sql2).Tables[0].Rows[0];
                    var shippingMethod = rows["ShippingMethodNumber"].ToString();
                    var CompanyID = rows["CompanyID"].ToString();
                    if (shippingMethod == "XB" || (shippingMethod == "TXB" && userSession.LoginCompany == "obredex"))
                    {
                        wayBillStatus = Model.WayBillStatus.WaitCabinet;
                        if (userSession.LoginCompany == "symelia" || userSession.LoginCompany == "zentano" || userSession.LoginCompany == "eltalin")
                        {
                            wayBillStatus = Model.WayBillStatus.WaitSip;
                        }
                    }



                    //第一个判断如果是修改蓝翼常规出库的status状态,
                    var OtherSet="";
                    // For this company and CompanyID pair the waybill status is left unchanged,
                    // and only the modifier and packed fields are updated.
                    if (userSession.LoginCompany == "jalvera" && CompanyID == "53")
                    {

                    }
                    else
                    {
                        OtherSet = OtherSet + ",FSTATUS='" + wayBillStatus + "'";
                    }
                    // Unlike CompletePicking, the packed date and picker are always stamped here,
                    // because the whole waybill is treated as packed.
                    connection.Execute(@"update T_SAL_WAYBILL set FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE(),FPACKEDDATE=GETDATE(),FPICKERID=@ModifierId "+ OtherSet + " where FID=@Id;", new { ModifierId = userSession.UserId, Id = batchSearchById.Id }, transaction);

                    // Every express row linked through T_SAL_WAYBILL_E is set to FinishPacking,
                    // including rows still in Waitstock.
                    connection.Execute(@"update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status,FPACKINGUSERID=@UserId,FPACKINGDATE=GETDATE()
                                                , FMODIFIERID =@UserId, FMODIFYDATE = GETDATE()
                                                where FID in (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID =@Id);", new { Status = Model.ExpressStatus.FinishPacking, UserId = userSession.UserId, Id = batchSearchById.Id }, transaction);

                    #region 写操作日志表
                    // A single log entry on the waybill covers both updates.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt32(batchSearchById.Id),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "打包完成",
                        Contents = $"运单{batchSearchById.Id}打包完成",
                        JsonData = JsonConvert.SerializeObject(batchSearchById)
                    }, connection, transaction);
                    #endregion

                    #endregion

                    // The waybill and express updates commit together with the log.
                    transaction.Commit();

                    flag = true;
                }


            }
            catch (Exception ex)
            { throw ex; }
            // True after commit. Every failure path throws instead.
            return flag;
        }
        #endregion
    }
}
