/*
 * Takes a batch of incoming waybills and writes each one into T_SAL_WAYBILL under one SQL
 * transaction, matching existing rows by a number built from the incoming Id plus "_E". Each item
 * is checked and mapped field by field into a new WayBillModel, with shipping, goods nature and
 * port codes resolved to ids. A matched row is updated and its volume rows in T_SAL_WAYBILL_V are
 * synced; an unmatched one is inserted with a generated id, a log entry, volume rows, a track and
 * a fee record. After each item, the header's quantity, weight and volume totals are recomputed
 * from its volume rows. The transaction commits only after every item succeeds, and statistics
 * then run for the newly inserted ids.
 */
using Dapper;
using System;
using System.Collections.Generic;
using MIROVIA.Services.LY.DAL;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// ENT推送多个运单的方法
        /// </summary>
        /// <returns></returns>
        public static bool BatchAddWayBill(AccountStatementModel accountStatementModel, UserSession userSession)
        {
            // Stays false unless the whole batch commits. Every failure is rethrown, so callers
            // get either true or an exception.
            bool flag = false;
            IDbTransaction trans = null;
            try
            {
                // A null model, a null list or an empty list is rejected before any connection is
                // opened.
                if (accountStatementModel == null || accountStatementModel.v_WayBillModels == null || accountStatementModel.v_WayBillModels.Count <= 0)
                {
                    throw new Exception("请传入运单数据");
                }
                else
                {
                    trans = null;
                    // One connection and one transaction cover every item in the batch. A throw on
                    // any item skips the commit, so none of the writes made through this
                    // transaction are kept.
                    using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {

                        if (conn.State == ConnectionState.Closed) conn.Open();
                        trans = conn.BeginTransaction();
                        //批量插入运单数据
                        string sql = "";
                        // Collects only ids of newly inserted waybills. Updated waybills are never
                        // added, so statistics after commit cover inserts only.
                        List<long> lstIds = new List<long>();
                        for (int i = 0; i < accountStatementModel.v_WayBillModels.Count; i++)
                        {
                            var wayBillModel = accountStatementModel.v_WayBillModels[i];
                            var waybill = new WayBillModel();

                            //根据运单查询其在银合的存不存在
                            if (wayBillModel == null || wayBillModel.Id == null || wayBillModel.Id <= 0)
                            {
                                // A positive Id is required because it forms the lookup number and
                                // the stored FNUMBER.
                                throw new Exception(string.Format("运单Id必须有值"));
                            }

                            sql = "select FID from T_SAL_WAYBILL where FNUMBER=@Number";
                            // Example: an incoming Id of 1001 is looked up as "1001_E".
                            // FirstOrDefault yields 0 when no row matches, and 0 selects the
                            // insert branch further down.
                            long id = conn.Query<long>(sql, new { Number = wayBillModel.Id + "_E" }, trans).FirstOrDefault();


                            // The shipping method code is required before it is mapped to fixed
                            // ids.
                            if (String.IsNullOrWhiteSpace(wayBillModel.ShippingMethodNumber))
                            {
                                throw new Exception("推送的运单的运输方式没有");
                            }

                            // Only the exact, case-sensitive codes "DB", "XB" and "KY" are
                            // accepted. Each one sets a fixed method, channel and supplier id, and
                            // any other code aborts the batch.
                            if (wayBillModel.ShippingMethodNumber == "DB")
                            {
                                waybill.ShippingMethodId = 14;
                                waybill.ShippingChannelId = 38;
                                waybill.ChannelSupplierId = 27;
                            }
                            else if (wayBillModel.ShippingMethodNumber == "XB")
                            {
                                waybill.ShippingMethodId = 15;
                                waybill.ShippingChannelId = 37;
                                waybill.ChannelSupplierId = 26;
                            }
                            else if (wayBillModel.ShippingMethodNumber == "KY")
                            {
                                waybill.ShippingMethodId = 16;
                                waybill.ShippingChannelId = 33;
                                waybill.ChannelSupplierId = 16;
                            }
                            else
                            {
                                throw new Exception("只能推送运输方式是海运大包，空运和海运小包的运单");
                            }

                            waybill.Marks = wayBillModel.Marks;



                            //货物性质  
                            if (String.IsNullOrWhiteSpace(wayBillModel.GoodsNatureNumber))
                            {
                                throw new Exception("推送的运单的货物性质没有");
                            }
                            // The goods nature code is resolved through the cache and must map to
                            // an entry with a positive Id.
                            var supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber(wayBillModel.GoodsNatureNumber);
                            if (supportInfo == null || supportInfo.Id == null || supportInfo.Id <= 0)
                            {
                                throw new Exception("推送的运单的货物性质在银合没有");
                            }
                            waybill.GoodsNatureId = supportInfo.Id;




                            //目的地
                            if (String.IsNullOrWhiteSpace(wayBillModel.PortNumber))
                            {
                                throw new Exception("推送的运单的目的地没有");
                            }
                            // The port is resolved the same way. If the resolved name contains
                            // "西马" and STOCKNAME contains "义乌", the entry for "MY-YW" is used
                            // instead.
                            supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber(wayBillModel.PortNumber);
                            if (supportInfo != null && supportInfo.Name.Contains("西马") && wayBillModel.STOCKNAME != null && wayBillModel.STOCKNAME.Contains("义乌"))
                            {
                                supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("MY-YW");
                            }
                            // The port check runs after the substitution, so the replacement entry
                            // must also resolve to a positive Id.
                            if (supportInfo == null || supportInfo.Id == null || supportInfo.Id <= 0)
                            {
                                throw new Exception("推送的运单的目的地在银合没有");
                            }
                            long? portId = supportInfo.Id;
                            if (portId == null || portId <= 0)
                            {
                                throw new Exception("推送的运单的目的地在银合没有");
                            }
                            waybill.PortId = portId;

                            // Blank date strings become null, so they are bound as SQL NULL rather
                            // than as empty text.
                            waybill.CreateDate = string.IsNullOrWhiteSpace(wayBillModel.CreateDate) ? null : wayBillModel.CreateDate;
                            // Uses the same "_E" number as the lookup, so pushing the same Id
                            // again finds this row and updates it.
                            waybill.Number = wayBillModel.Id + "_E";
                            waybill.StorageDate = string.IsNullOrWhiteSpace(wayBillModel.StorageDate) ? null : wayBillModel.StorageDate;
                            waybill.GoodsName = wayBillModel.GoodsName;
                            waybill.Consignees = wayBillModel.Consignees;
                            waybill.OrderType = wayBillModel.OrderType;
                            waybill.Tel = wayBillModel.Tel;
                            waybill.Postcode = wayBillModel.Postcode;
                            waybill.Address = wayBillModel.Address;
                            waybill.Remarks = wayBillModel.Remarks;
                            waybill.Status = wayBillModel.Status;



                            //补一下运输方式，头程供应商，头程渠道， 防止银合那边存在空的问题
                            if ((waybill.ShippingChannelId ?? 0) < 1 && waybill.ShippingMethodId > 0)
                            {
                                if (waybill.ShippingMethodId == 14)
                                {
                                    waybill.ShippingChannelId = 38;
                                    waybill.ChannelSupplierId = 27;
                                }
                                else if (waybill.ShippingMethodId == 15)
                                {
                                    waybill.ShippingChannelId = 37;
                                    waybill.ChannelSupplierId = 26;
                                }
                                else if (waybill.ShippingMethodId == 16)
                                {
                                    waybill.ShippingChannelId = 33;
                                    waybill.ChannelSupplierId = 16;
                                }
                            }

                            waybill.CreaterId = 0;
                            // The creator is fixed at 0, and the company is resolved by name
                            // through the cache for every item.
                            waybill.CompanyId = CommonCache.GetCompanyInfo("义乌分公司").Id;


                            //加一个保存体积集合




                            if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                            {
                                // An empty incoming list is stored as null, so the later Count
                                // checks skip all volume work for this item.
                                waybill.VolumeCollection = wayBillModel.VolumeCollection;
                            }
                            else
                            {
                                waybill.VolumeCollection = null;
                            }


                            int iResult = 0;
                            // A positive id means the number already exists, so the row is updated
                            // in place.
                            if (id > 0)
                            {
                                iResult = Convert.ToInt32(id);
                                waybill.Id = id;
                                //修改
                                SearchFormateModel searchForm = CommonFunctionHelper.GetSearchFormate(waybill);
                                // GetSearchFormate builds the SET list and key condition from the
                                // waybill model. Dapper then binds their parameters from the same
                                // model, including the Id set just above.
                                string sql2 = string.Format(@"Update T_SAL_WAYBILL set {0}
                                                                where  {1};", searchForm.UpdateField, searchForm.PKField);
                                conn.Execute(sql2, waybill, trans);

                                // Volume rows are synced only when items were sent. An empty or
                                // null collection leaves the existing volume rows of this waybill
                                // untouched.
                                if (waybill.VolumeCollection != null && waybill.VolumeCollection.Count > 0)
                                {
                                    //批量修改运单体积

                                    var lstids = waybill.VolumeCollection.Where(v => (v.Id ?? 0) > 0).Select(v => (v.Id ?? 0)).ToList();
                                    // Reads the stored weight and volume totals before any change,
                                    // so they can be compared with the new totals for logging.
                                    var waybillSumvolume = conn.QueryFirstOrDefault("select isnull(sum(FWEIGHT),0) as Weight,isnull(sum(FVOLUME),0) as Volume from T_SAL_WAYBILL_V where FWAYBILLID=@WayBillId", new { WayBillId = waybill.Id }, trans);
                                    if (waybillSumvolume.Volume == null)
                                    {
                                        waybillSumvolume.Volume = 0;
                                    }
                                    if (waybillSumvolume.Weight == null)
                                    {
                                        waybillSumvolume.Weight = 0;
                                    }
                                    // Previous totals are rounded to 3 decimals so they compare on
                                    // the same scale as the new totals.
                                    decimal otherWeight = Math.Round((decimal)waybillSumvolume.Weight, 3);
                                    decimal otherVolume = Math.Round((decimal)waybillSumvolume.Volume, 3);

                                    // Removes this waybill's volume rows whose FID is not among
                                    // the incoming ids, and Dapper expands the list into the IN
                                    // clause. When no incoming item carries an Id, the list is
                                    // empty and Dapper's empty-list expansion makes NOT IN match
                                    // every row, so all existing rows are deleted.
                                    conn.Execute(@"delete T_SAL_WAYBILL_V where FWAYBILLID=@WayBillId and FID not in @Ids;", new { WayBillId = waybill.Id, Ids = lstids }, trans);
                                    decimal totalvolume = 0;
                                    decimal totalweight = 0;
                                    foreach (var item in waybill.VolumeCollection)
                                    {
                                        // Every item is tied to this waybill before it is written.
                                        item.WayBillId = waybill.Id;
                                        // A null Id compares false here, so items without an Id
                                        // take the insert path.
                                        if (item.Id > 0)
                                        {
                                            conn.Execute(@"update T_SAL_WAYBILL_V set FLENGTH=@Length,FWIDTH=@Width,FHEIGHT=@Height 
                                                                    ,FVOLUME=@Volume,FWEIGHT=@Weight,FQTY=@QTY,FISFULLVOLUME=@IsFullVolume
                                                                     ,FEXPRESSNUMBER=@ExpressNumber,FWAYBILLNUMBER=@WayBillNumber
                                                                    where FWAYBILLID=@WayBillId and FID= @Id;",
                                                item, trans);
                                        }
                                        else
                                        {
                                            // New volume rows include express and waybill numbers,
                                            // the same columns the update above writes.
                                            conn.Execute(@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER)
                                                                    values(@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@ExpressNumber,@WayBillNumber);",
                                                 item, trans);
                                        }

                                        // Each value is rounded to 3 decimals before it is added.
                                        // Example: volumes 0.12345 and 0.1 give 0.123 + 0.100 =
                                        // 0.223.
                                        if (item.Volume.HasValue)
                                            totalvolume += Math.Round(decimal.Parse(item.Volume.ToString()), 3);

                                        if (item.Weight.HasValue)
                                            totalweight += Math.Round(decimal.Parse(item.Weight.ToString()), 3);
                                    }


                                    //运单体积发生修改后需要记录修改日志，便于以后排查
                                    if (otherWeight > 0 || otherVolume > 0)
                                    {
                                        if (otherVolume != totalvolume || otherWeight != totalweight)
                                        {
                                            OperationLogModel logModel = new OperationLogModel();
                                            logModel.UserId = 0;
                                            logModel.BillId = waybill.Id;
                                            logModel.TableName = DBTableName.WAYBILL;
                                            logModel.OperateDate = DateTime.Now.ToString();
                                            logModel.OperateType = OperationLogType.ModifyVolum;
                                            logModel.Contents = string.Format("修改运单{0}体积:{1} -> {2},重量：{3} -> {4}", waybill.Id, otherVolume, totalvolume,
                                                otherWeight, totalweight);
                                            // Stores the whole updated model as JSON alongside the
                                            // readable change text.
                                            logModel.JsonData = JsonConvert.SerializeObject(waybill);
                                            // Written on the same connection and transaction, so
                                            // the log entry is kept or dropped together with the
                                            // volume changes.
                                            CommonDALHelper.WriteOperateLog(logModel, conn, trans);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //判断运单是否添加过了
                                waybill = CheckedWaybill(waybill, userSession);
                                //增加
                                SearchFormateModel searchForm = CommonFunctionHelper.GetSearchFormate(waybill);
                                // The FID comes from getWaybillId, not from the database. It is
                                // spliced into the insert fragments; for example
                                // "(FNUMBER,FPORTID)" becomes "(FID,FNUMBER,FPORTID)", and the new
                                // id is likewise placed first in the values list.
                                var newid = getWaybillId();
                                //设置ID
                                searchForm.InsertField = searchForm.InsertField.Replace("(", "(FID,");
                                searchForm.InsertValue = searchForm.InsertValue.Replace("(", "(" + newid + ",");

                                sql = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchForm.InsertField, searchForm.InsertValue);
                                // Execute returns an affected-row count. The next line replaces it
                                // with the generated id, and every later step in this branch is
                                // keyed on that id.
                                iResult = conn.Execute(sql, waybill, trans);

                                iResult = Convert.ToInt32(newid);
                                // Records the creation with user 0 inside the transaction.
                                CommonDALHelper.WriteOperateLog(new OperationLogModel
                                {
                                    UserId = 0,
                                    BillId = iResult,
                                    TableName = DBTableName.WAYBILL,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.Create,
                                    Contents = string.Format("ENT推送新增运单{0}", iResult),
                                    JsonData = ""
                                }, conn, trans);
                                // Also sends the full mapped waybill as JSON to the logger.
                                logger.Info("ENT推送新增运单" + JsonConvert.SerializeObject(waybill));

                                // Each volume item becomes a fresh model tied to the new id.
                                // Dapper runs the insert once per element of the list.
                                if (waybill.VolumeCollection != null && waybill.VolumeCollection.Count > 0)
                                {
                                    //批量新增运单体积
                                    var lstVolume = waybill.VolumeCollection.Select(item => new WayBillVolumeModel
                                    {
                                        WayBillId = iResult,
                                        Length = item.Length,
                                        Width = item.Width,
                                        Height = item.Height,
                                        Volume = item.Volume,
                                        Weight = item.Weight,
                                        QTY = item.QTY,
                                        IsFullVolume = item.IsFullVolume,
                                    }).ToList();
                                    conn.Execute(@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME) 
                                                            values(@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume);", lstVolume, trans);
                                }

                                // Records the new id for statistics and adds a track for the entry
                                // found by "YDRK". The call receives the session but not this
                                // transaction.
                                if (iResult > 0)
                                {
                                    lstIds.Add(iResult);
                                    var supportTrack = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                                    TrackDALHelper.AddWayBillTrack(new SupportTrackModel
                                    {
                                        WayBillId = iResult,
                                        TrackId = supportTrack.Id,
                                        Token = waybill.Token
                                    }, userSession);
                                }

                                //计算运费
                                waybill.Id = iResult;
                                // The fee is written on the same connection and transaction. A
                                // false result throws, which aborts the whole batch before commit.
                                // After this branch, the header's quantity, weight and volume
                                // totals are recomputed from its volume rows, and the supplier is
                                // copied from the channel entry when that entry has one.
                                var sucFee = AddWaybillFee(waybill, trans, conn);
                                if (!sucFee)
                                {
                                    throw new Exception("添加运单运费信息失败");
                                }
                            }
                            //更新主表体积数据
                            conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id;
                                                        update a  set a.FCHANNELSUPPLIERID = b.FCHANNELSUPPLIERID
                                                        from T_SAL_WAYBILL a left
                                                        join T_BD_SHIPPINGCHANNELENTRY b on
                                                        a.FSHIPPINGCHANNELID = b.FID  where a.FID = @Id and isnull(b.FCHANNELSUPPLIERID,0)<> 0", new { Id = waybill.Id }, trans);
                        }

                        // Runs only after every item has passed all checks and writes, so the
                        // batch is saved all or nothing.
                        trans.Commit();

                        //统计
                        if (lstIds != null && lstIds.Count > 0)
                        {
                            // Runs after the commit and outside the transaction, so a failure here
                            // is thrown to the caller even though the waybills are already saved.
                            BatchInsertWayBillStatistics(lstIds);
                        }


                        // Reached only after the commit and the statistics call both succeed.
                        flag = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is passed on to the caller as an exception instead of a false
                // return.
                throw ex;
            }
            // Returns true here; a failed run never reaches this line because it throws instead.
            return flag;
        }
    }
}
