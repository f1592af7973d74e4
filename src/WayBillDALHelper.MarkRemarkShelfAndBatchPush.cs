/*
 * Adjusts waybill shipping marks and remarks for particular companies, fetches group label print
 * data, assigns waybills to a shelf, and pushes a batch of waybills to an external HTTP service.
 * The company-specific branches read the session company from CommonCache and compare its name
 * with fixed literals, so every other company gets values back unchanged. Each database method
 * opens its own SqlConnection from ConfigHelper and runs Dapper queries whose list parameters
 * expand into IN clauses. BatchPushWaybill loads waybills and their volume rows, hands them to
 * BatchPushWaybill_YH for the POST, and flags them as pushed only when the reply code is "0".
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns the mark, with "-" and the waybill id appended when the session company matches
        /// and the mark does not already carry it. For example, mark "ABC" with waybill 378 becomes
        /// "ABC-378", but "PO1_-1-378" with waybill 378 stays as it is. When isNeedExecUpdateSQL is
        /// true, the new mark is also written to the waybill's FMARKS column and the result is
        /// logged.
        /// </summary>
        public static string appendWaybillNO2Mark(string mark, long? waybill, bool isNeedExecUpdateSQL)//@20220802 mark结尾加上运单号
        {
            CompanyServerModel companyServerModel = CommonCache.GetSessionCompanyServer();
            if (null != companyServerModel)
            {
                // The comparison is exact and case-sensitive, and a null or empty mark skips it.
                // When there is no session company, the mark is returned untouched.
                if (companyServerModel.CompanyName.Equals("jalvera"))
                {
                    //jalvera，20220802 all 文件自动水印打印添加： a 唛头-运单号
                    if (null != mark && mark.Length > 0)
                    {
                        // The suffix is appended when the mark has no '-' at all, or when it does
                        // not already end in "-<waybill>". A mark that already ends in "-378" for
                        // waybill 378 is therefore never extended twice.
                        if (mark.IndexOf("-") == -1 ||  //存储的文件名中未包含报关单号才自动添加，但是又担心有人主动加“- wayBillId” 会造成单纯 wayBillId 的重复，所以干脆直接判断有无'-'(运单类型都与时间相关，必然带包 '-')
                            !mark.Trim().EndsWith('-' + waybill.ToString()) //sMark（存文件时的名）结尾肯定不是 运单Id，比如：PO20211120007_-1-378 ，所以要把 wayBillId 附加上
                        )
                        {
                            // A null or non-positive waybill leaves the mark unchanged even when
                            // the suffix test passed. A null waybill turns into an empty string in
                            // the EndsWith test above, so the flow reaches this line and stops
                            // here.
                            if (waybill.HasValue && waybill > 0)//@20220802 mark结尾加上运单号
                            {
                                mark = mark + '-' + waybill;//@20220802 mark结尾加上运单号
                                if (isNeedExecUpdateSQL)
                                {
                                    string newValue = "";
                                    using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))//@20220812 更新唛头
                                    {//@20220812 更新唛头
                                        // Updates the row whose FID equals the waybill id. If no
                                        // row matches, the affected count is 0 and the log records
                                        // the failure text instead.
                                        int exResult = conn.Execute(@"update T_SAL_WAYBILL set FMARKS = @Marks
                                            where FID=@Id", new { Id = waybill, Marks = mark });//@20220812 更新唛头
                                        if (exResult > 0)//@20220812 更新唛头
                                        {//@20220812 更新唛头
                                            newValue = "更新成功";//@20220812 更新唛头
                                        }
                                        else//@20220812 更新唛头
                                        {//@20220812 更新唛头
                                            newValue = "更新失败";//@20220812 更新唛头
                                        }//@20220812 更新唛头
                                    }//@20220812 更新唛头
                                    // The log is written whether or not the update matched a row,
                                    // and its Contents carry the new mark and the outcome text. It
                                    // uses a fixed user id of 1 and no connection, since the
                                    // update connection is already disposed at this point.
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                                    {//@20220812 更新唛头
                                        UserId = 1,//@20220812 更新唛头
                                        BillId = waybill,//@20220812 更新唛头
                                        TableName = DBTableName.WAYBILL,//@20220812 更新唛头
                                        OperateDate = DateTime.Now.ToString(),//@20220812 更新唛头
                                        OperateType = OperationLogType.Create,//@20220812 更新唛头
                                        Contents = $"运单{waybill}更新唛头为{mark}:蓝翼需求,结果：{newValue}" //@20220812 更新唛头
                                    }, null, null);//@20220812 更新唛头
                                }//@20220812 更新唛头
                            }
                            else
                            {//@20220814 wayBill为0（只有PreAccount才这样） 
                                //审核TEMU/Shopify/etc. 客户预报时，还没产生waybill ID 就需要推送JMS等，此时推送了含waybill无效的曝光图
                                //2022-08-14 先按原code不传waybill
                            }
                        }
                    }
                }
            }
            // The caller receives the possibly extended mark even when the database update
            // affected no row.
            return mark;
        }

        /// <summary>
        /// Returns true only when the session company exists and its name matches the literal
        /// exactly. assembleCustRemarkToWayBillProfit uses this as its switch.
        /// </summary>
        public static bool isAddCustRemarkToWayBillProfit()
        {
            CompanyServerModel companyServerModel = CommonCache.GetSessionCompanyServer();
            if (null != companyServerModel)
            {
                if (companyServerModel.CompanyName.Equals("dalsalix"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When the company switch is on, joins the non-empty customer remarks, bill remarks and
        /// remarks, in that order, with ", ". The result overwrites v_wayBill.Remarks and is
        /// returned. For example, CustRemarks "A", BillRemarks "" and Remarks "C" give "A, C".
        /// Because Remarks is both an input and the output, a second call on the same object folds
        /// the combined text in again.
        /// </summary>
        public static string assembleCustRemarkToWayBillProfit(V_WayBillModel v_wayBill)
        {
            bool isPrivorioMode = isAddCustRemarkToWayBillProfit();//@20230622 dalsalix-通知需求：增加客户备注、单据备注到运单备注(fremarks)
            string Separator = ", ";//@20230622
            string SummaryRemarks = "";//@20230622
            // StringUtils.RemoveNull is applied before each emptiness test, so null fields are
            // skipped like empty ones. Each kept part is followed by the separator, and the
            // trailing one is trimmed below.
            if (isPrivorioMode && StringUtils.RemoveNull(v_wayBill.CustRemarks) != "") { SummaryRemarks += StringUtils.RemoveNull(v_wayBill.CustRemarks) + Separator; }//@20230622
            if (isPrivorioMode && StringUtils.RemoveNull(v_wayBill.BillRemarks) != "") { SummaryRemarks += StringUtils.RemoveNull(v_wayBill.BillRemarks) + Separator; }//@20230622
            if (isPrivorioMode && StringUtils.RemoveNull(v_wayBill.Remarks) != "") { SummaryRemarks += StringUtils.RemoveNull(v_wayBill.Remarks) + Separator; }//@20230622

            // Removes only the last ", ", so "A, C, " becomes "A, C".
            if (SummaryRemarks.EndsWith(Separator))//@20230622
            {//@20230622
                SummaryRemarks = SummaryRemarks.Substring(0, SummaryRemarks.Length - Separator.Length);//@20230622
            }//@20230622
            // When the switch is off or all three fields are empty, SummaryRemarks stays "" and
            // the original Remarks are returned without modifying the object.
            if (SummaryRemarks.Length > 0)//@20230622
            {//@20230622
                logger.Info("Add CustomRemark/BillRemarks/Remarks, wayBillId [" + v_wayBill.Id.ToString() + "],SummaryRemarks:" + SummaryRemarks + "PrivorioMode:"+ isPrivorioMode.ToString());//@20230622
                v_wayBill.Remarks = SummaryRemarks;//@20230622
                return SummaryRemarks;
            }//@20230622
            else {
                return v_wayBill.Remarks;
            }
        }

        /// <summary>
        /// Reads label fields from T_SAL_Group for the given ids, joining customer and port names,
        /// and records a print log on the same connection. The rows come back in database order,
        /// not in the order of WaybillIds.
        /// </summary>
        public static List<HySmallLABELModel> BatchGetGroupPrintDataCOMONE(UserSession userSession, BatchWaybillModel batchWaybillModel)
        {
            List<HySmallLABELModel> hySmallLABELModels;
            try
            {
                // string.Format has no arguments here, so the SQL text passes through unchanged.
                // Dapper expands @WayBillId into one parameter per list item.
                string strSql = string.Format(@"select t1.FNUMBER as WayBillNumber, 
                t1.FCONTACT as ShipToContact,t2.FNAME AS PortName,t1.FMARKS as ShippingMarks,
                t1.FAddr as ShipToAddress,t1.FWEIGHT as Weight,t1.FVolume as Volume,
                t1.FCity as ShipToCity,t1.FState as ShipToState,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,
                t1.FPostcode as ShipToPostCode,t1.FTEL as ShipToTel,t1.FSTATUS AS Status, t1.FQTY as Qty,t1.FRemarks as Remarks
                from T_SAL_Group t1
                left join T_BD_CUSTOMER t3 on t1.FCUSTOMERID=t3.FID
                left join T_BD_SUPPORTINFO t2 on t1.FPORTID=t2.FID
                    where t1.FID in @WayBillId;");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Opened explicitly so that the query and the log write below share one open
                    // connection.
                    if (conn.State == ConnectionState.Closed) conn.Open();

                    hySmallLABELModels = conn.Query<HySmallLABELModel>(strSql, new { WayBillId = batchWaybillModel.WaybillIds }, null, true).ToList();//@20200221_拼团操作
                    // The log Contents list the requested ids, with a null id list treated as
                    // empty. JsonData stores the full fetched rows.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,//@20210628 ERP操作记录中增加用户ID
                        BillId = userSession.UserId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = System.DateTime.Now.ToString(),
                        OperateType = "拼团批量打印标签",
                        Contents = String.Format("运单{0}打印标签", String.Join(",", batchWaybillModel.WaybillIds ?? new List<string>())),
                        JsonData = JsonConvert.SerializeObject(hySmallLABELModels),
                    }, conn);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return hySmallLABELModels;
        }

        /// <summary>
        /// 运单上架
        /// </summary>
        /// <returns></returns>
        public static bool WayBillPutShelf(BatchWaybillDeclare batchWaybillDeclare, UserSession userSession)
        {
            bool flag = false;
            try
            {
                // Both checks run before any connection is created. An empty number list or a
                // blank shelf number raises an exception with a message.
                if (batchWaybillDeclare.lstWayBillNumber == null || batchWaybillDeclare.lstWayBillNumber.Count <= 0)
                {
                    throw new Exception(string.Format("请传入运单号"));
                }
                if (string.IsNullOrWhiteSpace(batchWaybillDeclare.ShelfNO))
                {
                    throw new Exception(string.Format("货架号是必填参数"));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<long> waybillIds = new List<long>();
                    string strSql = string.Format($@"select  FID Id,FNUMBER Number from T_SAL_WAYBILL where FNUMBER in @Ids;");
                    // Resolves waybill numbers to ids. Numbers with no matching row are silently
                    // dropped, and an error is raised only when none match.
                    var curPage = conn.Query<WayBillModel>(strSql, new { Ids = batchWaybillDeclare.lstWayBillNumber }, null, true).ToList();
                    if (curPage == null || curPage.Count <= 0)
                    {
                        throw new Exception(string.Format("未找到运单"));
                    }
                    // A null Id becomes 0, which matches no row in the update below.
                    waybillIds = curPage.Select(s => s.Id.GetValueOrDefault()).ToList();

                    strSql = string.Format($@"update  T_SAL_WAYBILL set FSHELFNO=@ShelfNO where   FID in @Ids;");
                    // All found waybills get the same shelf number in one statement. flag is true
                    // when at least one row changed.
                    int exResult = conn.Execute(strSql, new { ShelfNO = batchWaybillDeclare.ShelfNO, Ids = waybillIds });
                    flag = exResult > 0;
                    if (flag)//更新成功
                    {
                        // The log's BillId is the first resolved id, while Contents list every
                        // requested number, including any that were not found.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,//@20210628 ERP操作记录中增加用户ID
                            BillId = waybillIds[0],
                            TableName = DBTableName.WAYBILL,
                            OperateDate = System.DateTime.Now.ToString(),
                            OperateType = "运单上架",
                            Contents = string.Format("运单{0}上架成功", String.Join(",", batchWaybillDeclare.lstWayBillNumber.ToArray())),
                            JsonData = JsonConvert.SerializeObject(batchWaybillDeclare),
                        }, conn);
                        logger.Info(string.Format("运单{0}上架成功,参数：{1}", String.Join(",", batchWaybillDeclare.lstWayBillNumber.ToArray()), JsonConvert.SerializeObject(batchWaybillDeclare)));
                    }
                    else
                    {
                        logger.Error(string.Format("运单{0}上架失败,参数：{1}", String.Join(",", batchWaybillDeclare.lstWayBillNumber.ToArray()), JsonConvert.SerializeObject(batchWaybillDeclare)));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
        /// <summary>
        /// 推送至供应商
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillDeclare"></param>
        /// <returns></returns>
        public static bool BatchPushWaybill(BatchWaybillDeclare batchWaybillDeclare, UserSession userSession)
        {
            bool flag = false;
            try
            {
                // Only the id list is validated. A null or empty Token is still sent to the remote
                // service.
                if (batchWaybillDeclare.lstWayBillId == null || batchWaybillDeclare.lstWayBillId.Count <= 0)
                {
                    throw new Exception(string.Format("请传入运单的Id"));
                }
                List<V_WayBillModel> v_wayBillModels = new List<V_WayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string strSql = string.Format($@"select t1.FNUMBER as Number,t1.FId as Id ,FISPUSH as IsPush
                    ,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FVOLUME as Volume,  t1.FGOODSNAME as GoodsName
                    ,CONVERT(nvarchar,t1.FSTORAGEDATE,20)as StorageDate
                    ,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t5.FNAME as GoodsNatureName,t1.FSTATUS as Status,t1.FREMARKS as Remarks
                    ,t1.FGOODSNATUREID as GoodsNatureId,t5.FNAME as GoodsNatureName,t5.FNUMBER as GoodsNatureNumber
                    ,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate
                    ,t1.FORDERTYPE AS OrderType,t1.FPORTID as PortId ,t10.FNAME AS PortName,t10.FNumber as PortNumber
                    ,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees 
                    , t1.FState as State, t1.FCity as City, t1.FArea as Area,t6.FNAME STOCKNAME
                    from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID    
                    left join T_BD_WAREHOUSE t6 on t1.FSTOCKID=t6.FID
                     where t1.FID in @Ids;");
                    // Loads the waybill fields that make up the push payload; the left joins keep
                    // waybills whose shipping method, goods nature, port or warehouse is missing.
                    // If none of the ids exist, an exception is raised before anything is sent.
                    v_wayBillModels = conn.Query<V_WayBillModel>(strSql, new { Ids = batchWaybillDeclare.lstWayBillId }, null, true).ToList();
                    if (v_wayBillModels == null || v_wayBillModels.Count <= 0)
                    {
                        throw new Exception(string.Format("未找到运单"));
                    }
                    foreach (var v_wayBillModel in v_wayBillModels)
                    {
                        // Runs one volume query per waybill on the same connection, so n waybills
                        // cost n extra round trips.
                        strSql = string.Format($@"select a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume
                                        ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume
                                        from T_SAL_WAYBILL_V a  where a.FWAYBILLID=@Id;");
                        var lstVolumes = conn.Query<WayBillVolumeModel>(strSql, new { Id = (long?)v_wayBillModel.Id }, null, true).ToList();
                        // VolumeCollection is assigned only when rows exist; otherwise it keeps
                        // whatever value the model gives it.
                        if (lstVolumes != null && lstVolumes.Count > 0) v_wayBillModel.VolumeCollection = lstVolumes;
                    }
                    // All loaded waybills are sent in a single request, so success or failure
                    // applies to the whole batch.
                    HttpResponseModel responseModel = BatchPushWaybill_YH(v_wayBillModels, batchWaybillDeclare.Token);
                    flag = responseModel.code == HttpResponseCode.Success;
                    string logParams = JsonConvert.SerializeObject(batchWaybillDeclare);
                    // Masks every occurrence of the token in the serialized request before it is
                    // logged.
                    if (!string.IsNullOrEmpty(batchWaybillDeclare.Token)) logParams = logParams.Replace(batchWaybillDeclare.Token, "***");
                    if (flag)
                    {
                        // Sets FISPUSH for every requested id, including ids that returned no row
                        // in the load above.
                        strSql = string.Format($@"update T_SAL_WAYBILL set FISPUSH=1 where FID in @Ids");
                        conn.Execute(strSql, new { Ids = batchWaybillDeclare.lstWayBillId }, null, null);
                        logger.Info(string.Format("运单{0}推送成功,参数：{1}", String.Join(",", batchWaybillDeclare.lstWayBillId.ToArray()), logParams));
                    }
                    else
                    {
                        logger.Error(string.Format("运单{0}推送失败,参数：{1}", String.Join(",", batchWaybillDeclare.lstWayBillId.ToArray()), logParams));
                        // On failure nothing is updated, and the remote msg becomes the exception
                        // message that the outer catch rethrows.
                        throw new Exception(responseModel.msg);
                    }


                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// POSTs the token and waybill list as UTF-8 JSON and converts the reply into an
        /// HttpResponseModel. Code "0" maps to Success; anything else maps to Fail, carrying the
        /// reply's msg.
        /// </summary>
        public static HttpResponseModel BatchPushWaybill_YH(List<V_WayBillModel> v_wayBillModels, string Token)
        {
            string url = "https://yh.yh-wl.com/api/Waybill/BatchAddWayBill";
            string contentType = "application/json";
            // The anonymous object serializes to a JSON object with the properties Token and List,
            // which holds the full V_WayBillModel records.
            var parameters = new { Token = Token, List = v_wayBillModels };
            string data = JsonConvert.SerializeObject(parameters);
            var result_str = CommonFun.HttpPostData(url, data, System.Text.Encoding.UTF8, contentType);
            var result_json = JsonConvert.DeserializeObject<JObject>(result_str);
            HttpResponseModel httpResponseModel = new HttpResponseModel();
            // Value<string> also turns a numeric 0 into "0", so both a number and a string code
            // count as success. A missing or blank code falls through to Fail.
            if (!string.IsNullOrWhiteSpace(result_json.Value<string>("code")) && result_json.Value<string>("code") == "0")
            {
                httpResponseModel.code = HttpResponseCode.Success;
            }
            else
            {
                httpResponseModel.code = HttpResponseCode.Fail;
                httpResponseModel.msg = result_json.Value<string>("msg");
            }
            // The token is masked in the logged request the same way as in BatchPushWaybill.
            string logData = string.IsNullOrEmpty(Token) ? data : data.Replace(Token, "***");
            // Logs the raw reply, its re-serialized JObject and the masked request at Error level
            // on every call, whether the push succeeded or failed.
            logger.Error(string.Format("银合返回数据{0},参数：{1}", result_str+",解析后"+ JsonConvert.SerializeObject(result_json), logData));
            return httpResponseModel;
        }
    }
}
