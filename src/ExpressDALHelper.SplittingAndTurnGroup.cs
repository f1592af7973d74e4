/*
 * Creates split child parcels and moves delayed parcels to a later group in the delivery-express
 * tables. Each public method opens its own SQL connection and transaction and runs its checks and
 * writes through Dapper inside it. Every failed check throws, and the transaction is not
 * committed. ExpressSplitting copies the original parcel row into a new row under a suffixed
 * number, then adds image rows and refreshes image statistics after the commit. BatchTurnGroup
 * picks a target group for each parcel, validates the whole batch, then updates the parcels and
 * writes operation logs in the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Dapper;
using System.Data;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data.SqlClient;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 快递拆分；
        /// 拆分类型ExpressSplitModel必填值：ExpressNO
        /// </summary>
        /// <param name="expressSplitModel"></param>
        /// <returns></returns>
        public static bool ExpressSplitting(ExpressSplitModel expressSplitModel, UserSession userSession)
        {
            bool result = false;
            // The number is checked before any connection opens. It is the caller's number, not
            // the one stored on the loaded record, and it becomes the base of the child number.
            if (string.IsNullOrWhiteSpace(expressSplitModel.ExpressNO))
            {
                throw new Exception("快递单号接收失败！");
            }
            IDbTransaction transaction = null;
            try
            {
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    // The lookups, the insert and the image rows all share this one transaction,
                    // so a throw before the commit leaves none of them saved.
                    transaction = conn.BeginTransaction();
                    string sSql = "";
                    sSql = $@"select * from V_SAL_DELIVERYEXPRESS where Id=@Id; ";
                    // The source parcel is loaded by the model's PrimaryId, which is the FID of
                    // the parcel being split. The same PrimaryId is later used as the row to copy
                    // and as the child's FPRIMARYID.
                    ExpressModel ExpressFormData = conn.QueryFirstOrDefault<ExpressModel>(sSql, new { Id = expressSplitModel.PrimaryId }, transaction);
                    // This query is prepared here but only runs after the status and child checks
                    // below. It tests whether the suffixed number already exists.
                    sSql = $@"select FID from T_SAL_DELIVERYEXPRESS where FEXpressNO=@ExpressNO";
                    // A parcel with an empty status or in the waiting-for-stock status cannot be
                    // split.
                    if (string.IsNullOrWhiteSpace(ExpressFormData.Status) || ExpressFormData.Status == ExpressStatus.Waitstock)
                    {
                        logger.Error("拆分快递包裹失败，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession) + "拆分快递的信息：" + JsonConvert.SerializeObject(ExpressFormData));
                        throw new Exception("待入库包裹不可以拆分");
                    }

                    // A child row stores its parent in FPRIMARYID. A parcel that already has a
                    // positive PrimaryId is itself a split, and only originals can be split.
                    if (ExpressFormData.PrimaryId != null && ExpressFormData.PrimaryId > 0)
                    {
                        logger.Error("拆分快递包裹失败，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession) + "拆分快递的信息：" + JsonConvert.SerializeObject(ExpressFormData));
                        throw new Exception("快递拆分的子单不可再拆分，请拆分原始快递");
                    }
                    // The suffix is fixed. For example, "SF123" becomes "SF123_A", so a second
                    // split of the same original produces the same number and is rejected by the
                    // check below. The changed model is what the success and failure logs record.
                    expressSplitModel.ExpressNO = expressSplitModel.ExpressNO + "_A";

                    var Id = conn.QueryFirstOrDefault<long>(sSql, new { ExpressNO = expressSplitModel.ExpressNO }, transaction);
                    if (Id > 0)
                    {
                        logger.Error("拆分快递包裹失败，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession));
                        throw new Exception("快递单号已使用，请重新生成快递单号");
                    }
                    // The child copies most columns from the original row. It overrides the
                    // number, status, remarks, creator and modifier, group and parent id, and it
                    // blanks FISORDER. SCOPE_IDENTITY returns the FID of the new row.
                    sSql = $@"insert T_SAL_DELIVERYEXPRESS (FCUSTOMERID,FSHIPPINGMARKSID,FEXPRESSNO,FSHELFNO,FSTATUS,FIMAGEURI,FGOODSNATUREID,FGOODSNAME,FSTOCKID,FREMARKS,FRELMARKUSERID,FRELMARKDATE,
                                            FPACKINGUSERID,FPACKINGDATE,FSTUFFUSERID,FSTUFFDATE,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FEXPRESSTYPE,FPAIDAMOUNT,FSTORAGEDATE,FPUTAWAYDATE,FDELIVERYDATE,
                                            FBATCHNUMBER,FREJECTSTATUS,FREJECTDATE,FISFORECAST,FPRINTCOUNT,FEXPRESSCOMPANY,FISOPEN,FMARKS,FPCS,FGROUPNAME,FISORDER,FCOMPANYID,FGOODSVALUE,FGROUPID,FPRIMARYID)

                                            select FCUSTOMERID,FSHIPPINGMARKSID,@EXPRESSNO,FSHELFNO,@STATUS,FIMAGEURI,FGOODSNATUREID,FGOODSNAME,FSTOCKID,@Remarks,FRELMARKUSERID,FRELMARKDATE,
                                            FPACKINGUSERID,FPACKINGDATE,FSTUFFUSERID,FSTUFFDATE,@CREATERID,getdate(),@CREATERID,getdate(),FEXPRESSTYPE,FPAIDAMOUNT,FSTORAGEDATE,FPUTAWAYDATE,FDELIVERYDATE,
                                            FBATCHNUMBER,FREJECTSTATUS,FREJECTDATE,FISFORECAST,FPRINTCOUNT,FEXPRESSCOMPANY,FISOPEN,FMARKS,FPCS,FGROUPNAME,'',FCOMPANYID,FGOODSVALUE,@GROUPID,@PRIMARYID
                                            from  T_SAL_DELIVERYEXPRESS where FID=@Id;SELECT SCOPE_IDENTITY();";

                    var newId = conn.QueryFirstOrDefault<int>(sSql, new { EXPRESSNO = expressSplitModel.ExpressNO, STATUS = ExpressStatus.Instock, Remarks = expressSplitModel.Remarks, CREATERID = userSession.UserId, GROUPID = expressSplitModel.GroupId, PRIMARYID = expressSplitModel.PrimaryId, Id = expressSplitModel.PrimaryId }, transaction);
                    // The split only counts as done when the insert returns a positive identity.
                    result = newId > 0;
                    //拆分新快递新增相应的图片
                    if (!string.IsNullOrWhiteSpace(expressSplitModel.ImageUri))
                    {
                        // Image URIs arrive in one string separated by "@@#". For example,
                        // "a.jpg@@#b.jpg" gives two image rows. Empty pieces are kept and become
                        // empty rows, and each piece is trimmed.
                        List<string> imageLists = expressSplitModel.ImageUri.Split(new string[] { "@@#" }, StringSplitOptions.None).ToList();
                        List<object> objImages = new List<object>();
                        for (int i = 0; i < imageLists.Count; i++)
                        {
                            string imgUri = imageLists[i];
                            var objImage = new
                            {
                                ExpressId = newId,
                                ExpressNO = expressSplitModel.ExpressNO,
                                ImageUri = imgUri.Trim()
                            };
                            objImages.Add(objImage);
                        }
                        sSql = $@"insert T_SAL_DELIVERYEXPRESS_I(FEXPRESSID,FEXPRESSNO,FIMAGEURI) values(@ExpressId,@ExpressNO,@ImageUri);";
                        // Given a list, Dapper runs the insert once per element, all inside the
                        // transaction.
                        var efRows = conn.Execute(sSql, objImages, transaction);
                    }
                    transaction.Commit();
                    // This runs after the commit, so the child row and its images are already
                    // saved even if the statistics update throws.
                    UpdateExpressImageCountStatistics(newId);
                    logger.Info("拆分快递包裹成功，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession));
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged with the model, the user and the exception, then
                // rethrown to the caller.
                logger.Error("拆分快递包裹失败，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession) + "错误信息：" + JsonConvert.SerializeObject(ex));
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 快递批量转团
        /// </summary>
        /// <param name="expressIdModel"></param>
        /// <returns></returns>
        public static bool BatchTurnGroup(UserSession userSession,ExpressIdModel expressIdModel)
        {
            bool result = false;
            IDbTransaction transaction = null;
            try
            {
                // A null model or an empty id list is rejected before any connection is opened.
                if (expressIdModel==null || expressIdModel.ExpressIds==null|| expressIdModel.ExpressIds.Count==0)
                {
                    throw new Exception($@"传入的参数不对，请传入需转团的快递Id ");
                }
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    transaction = conn.BeginTransaction();
                    string sSql = "";
                    // For each parcel, this finds the customer's open groups on the same shipping
                    // channel that end later than the current group, and takes the smallest FID
                    // per end date. Rows come back ordered by that end date, earliest first, and
                    // each parcel keeps only its first row, the next group to end. Left joins keep
                    // parcels with no group or no candidate, and those are rejected below with a
                    // NGroupId that is null.
                    sSql = $@"select  FISDELAY IsDelay,FGROUPId as GroupId,FEXPRESSNO AS ExpressNO, min(t4.FId) as NGroupId,t1.FId as ExpressId from T_SAL_DELIVERYEXPRESS t1 
                                        left join T_SAL_GROUP t2 on t2.FID=t1.FGROUPID 
                                        left join T_BD_SHIPPINGCHANNELENTRY t3 on t3.FID=t2.FSHIPPINGCHANNELID
                                        left join T_SAL_GROUP t4 on t4.FSHIPPINGCHANNELID=t3.FID and t4.FCUstomerId=t2.FCUSTOMERID and t4.FSTATUS='未截团' and t4.FENDDATE>t2.FENDDATE
                                        where t1.FID in @Ids group by t4.FENDDATE,FISDELAY,FGROUPId,FEXPRESSNO,t1.FId order by t4.FENDDATE;";


                    //加载出拼团数据
                    List<ExpressTurnGroupModel> express = conn.Query<ExpressTurnGroupModel>(sSql, new { Ids = expressIdModel.ExpressIds }, transaction, true).GroupBy(i => i.ExpressId).Select(g => g.First()).ToList();
                    // The list is empty only when none of the given ids matched a parcel.
                    if (express == null || !(express.Count>0))
                    {
                        throw new Exception("未找到所传入的快递信息");
                    }
                    // The flag is compared as the string "1". One parcel that is not delayed
                    // aborts the whole batch, and the message joins every offending express number
                    // with commas.
                    var isDelayexps = express.Where(i => i.IsDelay != "1").ToList();
                    if (isDelayexps!=null && isDelayexps.Count>0)
                    {
                        var expressNOs = isDelayexps.Select(d => d.ExpressNO).ToList();
                        throw new Exception($@"快递{string.Join(",",expressNOs.ToArray())}不是延迟快递，不可做转团操作");
                    }

                    // The checks run in a fixed order: delay, then current group, then target
                    // group. Only the first failing category is reported.
                    var nullGroupexps = express.Where(i => i.GroupId == null || i.GroupId <= 0).ToList();
                    if (nullGroupexps != null && nullGroupexps.Count > 0)
                    {
                        var expressNOs = nullGroupexps.Select(d => d.ExpressNO).ToList();
                        throw new Exception($@"快递{string.Join(",", expressNOs.ToArray())}未加入过拼团，不可做转团操作");
                    }
                    // A null NGroupId comes from the left join when the customer has no open group
                    // on the same channel with a later end date.
                    var nullNGroupexps = express.Where(i => i.NGroupId == null || i.NGroupId <= 0).ToList();
                    if (nullNGroupexps != null && nullNGroupexps.Count > 0)
                    {
                        var expressNOs = nullNGroupexps.Select(d => d.ExpressNO).ToList();
                        throw new Exception($@"快递{string.Join(",", expressNOs.ToArray())}未找可转拼团，不可做转团操作");
                    }
                    //update
                    sSql = $@"update T_SAL_DELIVERYEXPRESS set FISDELAY=0,FGroupID=@NGroupId where FId=@ExpressId ";
                    // Dapper runs the update once per parcel. It binds NGroupId and ExpressId from
                    // each model and clears the delay flag as the parcel moves.
                    var rs = conn.Execute(sSql, express, transaction);
                    var expressNOs1 = express.Select(d => d.ExpressNO).ToList();
                    // Each log row is written on the same connection and transaction, so the logs
                    // are saved or dropped together with the updates.
                    foreach ( var exp in express)
                    {
                        //写入操作日志
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = exp.ExpressId,
                            TableName = DBTableName.DeliveryExpress,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.DelExpress,
                            Contents = string.Format("更新到货快递{0}的所属拼团", exp.ExpressNO),
                            JsonData = JsonConvert.SerializeObject(exp)
                        },
                        conn, transaction);
                    }
                    logger.Info($@"更新快递{string.Join(",", expressNOs1.ToArray())}的所属拼团,所传参数：{JsonConvert.SerializeObject(expressIdModel)}");
                    // Commit happens only after every update and log row, and result becomes true
                    // only after it.
                    transaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Unlike the split method, failures here are rethrown without being logged.
                throw ex;
            }
            return result;
        }
    }

}
