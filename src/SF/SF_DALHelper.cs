/*
 * Creates shipment orders, queries tracking routes and requests PDF labels through a courier's
 * open API, and reads the waybills that qualify for that courier from the database. Each API call
 * fetches a fresh access token through SFGetEncodeDecode and fills a dictionary of public
 * parameters. It then serializes a business payload to JSON, encrypts and signs it with
 * EncodeDecode, posts it, and decrypts a successful reply using the same timestamp and nonce.
 * CREATE_ORDER also rewrites the waybill's sub-order rows in one transaction, storing the master
 * and child tracking numbers that come back. CREATE_ORDER and GetTrackList share one static lock;
 * IECS_PRINT_ORDER does not take it.
 */
using Dapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Web;
using System.Web.Security;
using MIROVIA.Services.LY.DAL;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL.SF
{
    public class SF_DALHelper
    {
        /// <summary>
        /// Credentials and the AES key are read from configuration once, when the type is first
        /// used, so later configuration changes do not reach these fields.
        /// </summary>
        private static string sAppKey = ConfigHelper.GetConfigValue("SFAppkey");
        private static string sAppSecret = ConfigHelper.GetConfigValue("SFAppSecret");
        private static string sEncodingAESKey = ConfigHelper.GetConfigValue("SFEncodingAESKey");
        /// <summary>
        /// Copied into the paymentInfo block of every order that CREATE_ORDER sends.
        /// </summary>
        private static string payMonthCard = ConfigHelper.GetConfigValue("SFMonthCard");
        /// <summary>
        /// Shared by CREATE_ORDER and GetTrackList, so at most one of them runs at a time across
        /// all threads in the process.
        /// </summary>
        static object lockObject = new object();

        /// <summary>
        /// Pushes one waybill as a new order and, on success, stores the returned tracking numbers
        /// against its package rows. It returns the decrypted reply, or a failure result that
        /// carries the API error message.
        /// </summary>
        public static DecryptMsgResult CREATE_ORDER(SF_Model model)
        {
            lock (lockObject)
            {
                // The waybill must exist; the first match is used and a missing one aborts before
                // any token is requested.
                var list = WayBillDALHelper.QueryWayBill(null, new V_WayBillModel() { Id = model.Id });
                V_WayBillModel wayBillModel = new V_WayBillModel();
                if (list.FirstOrDefault() != null)
                {
                    wayBillModel = list.FirstOrDefault();
                }
                else
                {
                    throw new Exception("未找到该运单信息！");
                }
                // Milliseconds since the Unix epoch as an integer string, unlike GetTimeStamp's
                // seconds; the same value is reused later to decrypt the reply.
                string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString();
                string nonce = DateTime.Now.Ticks.ToString();
                EncodeDecode encodeDecode = null;
                ///API公共请求参数
                string sPostUrl = "https://api-ifsp.sf.global/openapi/api/dispatch";
                //获取access_token
                encodeDecode = SFGetEncodeDecode();
                // A null here means the token call returned no data; the waybill number is put
                // into the message so batch callers can tell which one failed.
                if (encodeDecode == null)
                {
                    throw new Exception("运单" + wayBillModel.Number + " 获取顺丰模型失败，请检查SFGetEncodeDecode！");
                }
                //准备构造数据
                Dictionary<string, string> param = new Dictionary<string, string>();
                // Public parameters sent with the body; signature is appended only after
                // encryption, because it comes out of EncryptMsg.
                param.Add("appKey", encodeDecode.m_sAppKey);
                param.Add("msgType", "IUOP_CREATE_ORDER");
                param.Add("token", encodeDecode.m_sToken);
                param.Add("timestamp", timestamp);
                param.Add("nonce", nonce);
                param.Add("lang", "zh-CN");
                Dictionary<string, object> param3 = new Dictionary<string, object>();
                #region 下订单数据
                // The customer and product code literals are sent exactly as written.
                param3.Add("customerCode", "<SF_CUSTOMER_CODE>");
                // The customer order number is the local current time, formatted by the current
                // culture.
                param3.Add("customerOrderNo", DateTime.Now.ToString());
                param3.Add("interProductCode", "INT0263");
                int parcelQuantity = 0;
                // One row per package record of the waybill; these rows later decide how many
                // sub-order rows are written and which package each row points to.
                string sqlpak = "select FID,FLength,FWidth,FHeight,FWeight,FQTY  from T_SAL_WAYBILL_V where FWayBillId=" + wayBillModel.Id;
                var kpdt = SqlHelper.Query(sqlpak).Tables[0];
                // A waybill with no package rows is rejected before anything is sent.
                if (kpdt.Rows.Count > 0)
                {
                    parcelQuantity = kpdt.Rows.Count;
                }
                else
                {
                    throw new Exception("运单" + wayBillModel.Number + "没有仓库体积信息！");
                }
                // The parcel count sent to the API is the waybill's QTY, not the number of package
                // rows counted above.
                param3.Add("parcelQuantity", wayBillModel.QTY);
                param3.Add("declaredValue", wayBillModel.ActualDeclaredValue);
                var currencydt = SqlHelper.Query("select SysMBOL  from V_BD_Customer where Id=" + StringHelper.ToLong(wayBillModel.CustomerId)).Tables[0];
                if (!(currencydt.Rows.Count > 0))
                {
                    throw new Exception("运单" + wayBillModel.Number + "未找到该客户的结算币别");
                }
                // This check runs after the currency lookup, so a customer with no currency row
                // reports that error first.
                if (wayBillModel.CustomerId == "0")
                {
                    throw new Exception("运单" + wayBillModel.Number + "该订单未分配所属客户");
                }
                // The first currency row's SysMBOL is used even if the query returns several rows.
                param3.Add("declaredCurrency", currencydt.Rows[0]["SysMBOL"]);
                //付款方式：收件人 仅限国际件使用
                var dd = new PaymentInfo
                {
                    payMethod = "1",
                    payMonthCard = payMonthCard,
                    taxPayMethod = "2",
                };
                param3.Add("paymentInfo", dd);
                var ss = new SenderInfo
                {
                    phoneNo = "+6560000000",
                    address = "1 Example Road #01-01",
                    contact = "Sample Trading Pte Ltd",
                    country = "SG",
                    postCode = "123456",
                    regionFirst = "Singapore",
                    regionSecond = "Singapore",
                    company = "Sample Trading Pte Ltd",
                };
                param3.Add("senderInfo", ss);
                // A port name equal to the fixed Chinese literal becomes "SG"; any other port name
                // is passed through unchanged as the country.
                var rr = new ReceiverInfo
                {
                    company = wayBillModel.Company,
                    phoneNo = wayBillModel.Tel,
                    address = wayBillModel.Address,
                    contact = wayBillModel.Consignees,
                    country = wayBillModel.PortName == "新加坡" ? "SG" : wayBillModel.PortName,
                    postCode = wayBillModel.Postcode,
                    regionFirst = wayBillModel.State,
                    regionSecond = wayBillModel.City,
                };
                param3.Add("receiverInfo", rr);
                var pi = new List<ParcelInfo>();
                // A single parcel entry for the whole waybill, with its declared value and
                // quantity; unit and originCountry are fixed literals.
                pi.Add(new ParcelInfo() {
                    amount = wayBillModel.ActualDeclaredValue,
                    quantity = wayBillModel.QTY,
                    name = wayBillModel.GoodsName,
                    unit = "单位",
                    originCountry = "原产国家"
                });

                param3.Add("parcelInfoList", pi);
                #endregion
                string signature = "";
                string msgData = "";
                string str = Newtonsoft.Json.JsonConvert.SerializeObject(param3);
                // EncryptMsg yields the encrypted body (msgData) and its signature from the JSON,
                // timestamp and nonce.
                int iRes = encodeDecode.EncryptMsg(str, timestamp, nonce, out msgData, out signature);
                param.Add("signature", signature);
                //准备请求
                string result = CommonFun.HttpPostData_SF(sPostUrl, msgData, Encoding.UTF8, "application/json", param);
                // Only the envelope is parsed here; the business result is inside apiResultData
                // and has to be decrypted.
                apiResult apiResult = Newtonsoft.Json.JsonConvert.DeserializeObject<apiResult>(result);
                //decode数据
                if (apiResult.apiResultCode == "0")
                {
                    string Decrypt;

                    // Decryption needs the exact timestamp and nonce used when the request was
                    // encrypted.
                    int dRes = encodeDecode.DecryptMsg(timestamp, nonce, apiResult.apiResultData, out Decrypt);

                    var reject = Newtonsoft.Json.JsonConvert.DeserializeObject<DecryptMsgResult>(Decrypt);
                    // The database is written only when the decrypted reply reports success;
                    // otherwise the reply is returned untouched.
                    if (reject.success)
                    {
                        //处理顺丰返回子运单号
                        List<string> childWaybillNoList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(reject.data.childWaybillNoList.ToString());
                        List<WayBillSubOrderModel> wayBillSubOrderModels = new List<WayBillSubOrderModel>();
                        int tt = 0;
                        // Each package row adds FQTY sub-orders, with reference Id_(i+tt). For Id
                        // 7 and FQTY values 2 and 1: row 0 gives 7_1 and 7_2, and row 1 gives 7_4.
                        // A fractional FQTY such as 1.5 yields two entries.
                        for (int i = 0; i < kpdt.Rows.Count; i++)
                        {
                            var packId = StringHelper.ToLong(kpdt.Rows[i]["FID"]);
                            var packQty = Transformation.ToDecimal(kpdt.Rows[i]["FQTY"]);
                            for (int j = 0; j < packQty; j++)
                            {
                                tt += 1;
                                wayBillSubOrderModels.Add(new WayBillSubOrderModel()
                                {
                                    WaybillId = wayBillModel.Id,
                                    ReferenceNumber = wayBillModel.Id + "_" + (i + tt),
                                    PackageId = packId
                                });
                            }
                        }
                        // Delete, insert, re-read and update all run in one transaction on this
                        // connection. If any step throws, the using block disposes the connection
                        // with the transaction uncommitted, so none of the changes are kept.
                        using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                        {
                            IDbTransaction dbTransaction = null;
                            if (conn.State == ConnectionState.Closed)
                                conn.Open();

                            dbTransaction = conn.BeginTransaction();
                            // Existing sub-order rows for the waybill are removed first, so a
                            // repeated push replaces them instead of adding to them.
                            string sql = string.Format(@"delete T_BD_KERRY where FWAYBILLID=" + wayBillModel.Id);
                            conn.Execute(sql, null, dbTransaction);

                            sql = string.Format(@"insert T_BD_KERRY (FWAYBILLID,FREFERENCENUMBER,FPACKAGEID) values(@WaybillId,@ReferenceNumber,@PackageId);");
                            // Given a list, Dapper runs the insert once for each sub-order model.
                            conn.Execute(sql, wayBillSubOrderModels, dbTransaction);

                            // Rows are read back inside the transaction to get the FIDs the
                            // database assigned, ordered by reference number as a string.
                            sql = string.Format(@"select a.FID Id ,a.FREFERENCENUMBER ReferenceNumber,FTrackingNumber TrackingNumber
                                    ,FPACKAGENUMBER PackageNumber,FSORTCODE SortCode,FLABELURL LabelUrl,
                                    a.FPACKAGEID PackageId,a.FWAYBILLID WaybillId,a.FStatus Status
                                    from T_BD_KERRY a  where FWAYBILLID=@Id order by a.FREFERENCENUMBER;");
                            var childrenList = conn.Query<WayBillSubOrderModel>(sql, new { Id = wayBillModel.Id }, dbTransaction).ToList();
                            var updateParams = new DynamicParameters();
                            // The master tracking number is bound once and used both for the first
                            // sub-order row and for the waybill header.
                            updateParams.Add("SfWaybillNo", Convert.ToString(reject.data.sfWaybillNo));
                            if (childrenList != null)
                            {
                                sql = "";
                                // The first row gets the master number and row i gets
                                // childWaybillNoList[i-1]. The reply must hold at least one child
                                // number for every row after the first; otherwise the indexer
                                // throws and nothing is committed.
                                for (int i = 0; i < childrenList.Count; i++)
                                {
                                    if (i == 0)
                                    {
                                        sql += string.Format(@"update T_BD_KERRY set FTrackingNumber=@SfWaybillNo where FId ={0} and FWAYBILLID={1};", childrenList[i].Id, wayBillModel.Id);
                                    }
                                    else
                                    {
                                        sql += string.Format(@"update T_BD_KERRY set FTrackingNumber=@ChildNo{0} where FId ={1} and FWAYBILLID={2};", i, childrenList[i].Id, wayBillModel.Id);
                                        updateParams.Add("ChildNo" + i, childWaybillNoList[i - 1]);
                                    }
                                }
                                // The waybill header's track number is set to the master number in
                                // the same batch.
                                sql += string.Format(@"update  T_sal_waybill set  ftrackno=@SfWaybillNo where fid='{0}';", wayBillModel.Id);
                            }


                            // If no rows were read back, sql holds only the header update, which
                            // still runs.
                            if (!string.IsNullOrWhiteSpace(sql))
                            {
                                conn.Execute(sql, updateParams, dbTransaction);
                            }

                            dbTransaction.Commit();
                        }
                        // The success message replaces whatever msg the API returned, and only
                        // after the commit.
                        reject.msg = "运单" + wayBillModel.Number + "推送顺丰成功";
                    }
                    return reject;
                }
                else
                {
                    // A non-zero apiResultCode is reported as an unsuccessful result instead of
                    // being thrown, so callers can collect messages per waybill.
                    var res = new DecryptMsgResult()
                    {
                        success = false,
                        msg = "运单 " + wayBillModel.Number + " 推送失败:" + apiResult.apiErrorMsg
                    };

                    return res;
                }
            }
        }

        /// <summary>
        /// 查询运单主表
        /// </summary>
        /// <param name="inOneHourModel"></param>
        /// <returns></returns>
        public static List<SF_Model> QueryWayBillInfo(SF_Model inOneHourModel)
        {
            // Returns waybills tied to this courier's fixed supplier code that have weight and one
            // of three open statuses, narrowed by the filters in the model. The model must not be
            // null, because its fields are read without a check.
            List<SF_Model> list = new List<SF_Model>();

            try
            {
                string statusWhere = WayBillStatus.Shipped;
                statusWhere = "";
                string staffId = "";
                // A positive SalerId is moved into staffId and cleared on the model, which changes
                // the caller's object. The filter added below also matches waybills that have no
                // saler.
                if (inOneHourModel != null && inOneHourModel.SalerId != null && inOneHourModel.SalerId > 0)
                {
                    staffId = inOneHourModel.SalerId.ToString();
                    inOneHourModel.SalerId = null;
                }

                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<SF_Model>(inOneHourModel);
                // Every property of the model becomes a SQL parameter, which is how @Keywords in
                // the keyword filter gets its value.
                DynamicParameters queryParams = new DynamicParameters(inOneHourModel);
                string whereFormate = " 1=1 ";
                if (inOneHourModel.Id != null)
                {
                    whereFormate += " and a.Id=" + inOneHourModel.Id;
                }
                if (!string.IsNullOrWhiteSpace(inOneHourModel.BegEndDate))
                {
                    // The range text must contain " - "; "A - B" gives range[0] = "A" and range[1]
                    // = "B", and text without the separator makes range[1] throw.
                    string[] range = inOneHourModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // Compares whole days, so both ends are inclusive whatever time of day
                    // CreateDate holds.
                    whereFormate += " and DATEDIFF(dd,a.CreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,a.CreateDate,@QueryEndDate)>=0 ";
                    queryParams.Add("QueryBegDate", range[0]);
                    queryParams.Add("QueryEndDate", range[1]);
                }
                if (!string.IsNullOrWhiteSpace(inOneHourModel.Keywords))
                {
                    whereFormate += " and (a.Number like '%'+@Keywords+'%' or a.Marks like '%'+@Keywords+'%'  or a.TrackNo like '%'+@Keywords+'%' or a.CustomerName like '%'+@Keywords+'%') ";
                }
                if (!string.IsNullOrWhiteSpace(statusWhere))
                {
                    whereFormate += string.Format(" and a.Status in ('{0}') ", statusWhere.Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(staffId))
                {
                    whereFormate += string.Format(" and (a.SalerId ='{0}' or isnull(a.SalerId,0)=0)", staffId);
                }
                // "-1" disables the print filter, "1" keeps printed waybills, and any other value,
                // null included, keeps only unprinted ones.
                if (inOneHourModel.HavePrint != "-1")
                {
                    if (inOneHourModel.HavePrint == "1")
                    {
                        whereFormate += string.Format(" and  PrintCount>0", inOneHourModel.HavePrint);
                    }
                    else
                    {
                        whereFormate += string.Format(" and  PrintCount=0", inOneHourModel.HavePrint);
                    }
                }
                if (!string.IsNullOrWhiteSpace(inOneHourModel.FormNO))
                {
                    // A _WAIT_PUSH suffix keeps waybills with no track number, and _DONE_PUSH
                    // keeps those that have one. The suffix is cut off the model's FormNO in
                    // place.
                    if (inOneHourModel.FormNO.EndsWith("_WAIT_PUSH"))
                    {
                        whereFormate += @" and isnull(a.TrackNo,'') = '' ";
                        int indexOf = inOneHourModel.FormNO.IndexOf("_WAIT_PUSH");
                        inOneHourModel.FormNO = inOneHourModel.FormNO.Substring(0, indexOf);
                    }
                    else if (inOneHourModel.FormNO.EndsWith("_DONE_PUSH"))
                    {
                        whereFormate += @" and isnull(a.TrackNo,'') <> '' ";
                        int indexOf = inOneHourModel.FormNO.IndexOf("_DONE_PUSH");
                        inOneHourModel.FormNO = inOneHourModel.FormNO.Substring(0, indexOf);
                    }
                }
                else
                {
                    // FormNO is required; an empty value aborts before the database is queried.
                    throw new Exception("数据异常，必须传入物流商代码！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // ChildSfNos joins every FREFERENCENUMBER of the waybill's package rows with
                    // commas; stuff removes the leading comma, and isnull turns "no rows" into an
                    // empty string. The status list and supplier code are fixed in the statement,
                    // and the newest waybills come first.
                    string sql = string.Format(@"select
isnull( stuff((
select  ',' +vv.FREFERENCENUMBER  from T_SAL_WAYBILL_V  vv where  vv.FWAYBILLID=a.Id for xml path('')),1,1,''),'') 'ChildSfNos'
                                                 ,a.Id,a.Number,CustomerNumber,a.CustomerName,a.QTY,a.Weight,CombineNO,CustomerId,ActualDeclaredValue
                                                ,a.Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId,a.GoodsNatureName,a.Status,a.Remarks
                                                ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                                ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName
                                                ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                            
                                                ,CustomerVolume,UnitPrice,PreferentialAmount,a.ChargeVolume,a.TrackNo,a.CostFreight,ChannelSupplierId 
                                                ,Postcode,Address,Tel,a.Marks,Consignees,a.PortId ,a.SalerName,a.SalerId,OrderType,a.PackedDate,a.DeliveryDate,CustNumer
                                                ,SupplierCode ,Account,PrintCount,PortName,b.ChannelName ChannelSupplierName  
                                                from V_SAL_WayBill a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                                where  {0} and isnull(a.Weight,0)>0  and a.Status in('待出货','已到齐','处理中')  and supplierCode='SF_SG' order by a.Id desc;", whereFormate);
                    list = conn.Query<SF_Model>(sql, queryParams).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return list;
        }

        /// <summary>
        /// Requests a new access token on every call and wraps it with the AES key and app key in
        /// an EncodeDecode. It returns null when the reply has no token data.
        /// </summary>
        static EncodeDecode SFGetEncodeDecode()
        {
            //获取token
            string sUrl = "https://api-ifsp.sf.global/openapi/api/token";
            // The app key and secret are sent as query-string parameters of a GET request.
            sUrl += string.Format("?appKey={0}&appSecret={1}", sAppKey, sAppSecret);
            string json = CommonFun.HttpGetUrl(sUrl, Encoding.UTF8);
            //序列化
            ApiResponse apiResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse>(json);
            if (apiResponse != null && apiResponse.ApiResultData != null)
            {
                var _accessToken = apiResponse.ApiResultData.AccessToken;
                // The token and the local time it was fetched are written to SF_Token_Cache on
                // every successful call.
                SF_Token_Cache.token = _accessToken;
                SF_Token_Cache.time = DateTime.Now;
                return new EncodeDecode(_accessToken, sEncodingAESKey, sAppKey);
            }

            return null;
        }

        /// <summary>
        /// Seconds since the Unix epoch as a double in current-culture text, fraction included; 1.5
        /// seconds after the epoch gives "1.5". CREATE_ORDER uses whole milliseconds instead, which
        /// would be "1500" there.
        /// </summary>
        static string GetTimeStamp()
        {
            DateTimeOffset now = DateTimeOffset.UtcNow;
            DateTimeOffset unixEpochStart = new DateTimeOffset(1970, 01, 01, 0, 0, 0, TimeSpan.Zero);
            Double timestamp = (now - unixEpochStart).TotalSeconds;
            return timestamp.ToString();
        }
        //顺丰查询实时路由API
        //快递公司工作人员可以通过快递员打单API下单后返回的子运单号，通过此接口调用，可以得到对应子运单号对应的实时路由信息。
        public static DecryptMsgResult GetTrackList(List<dynamic> nos)
        {
            lock (lockObject)
            {
                string timestamp = GetTimeStamp();
                // The nonce is the local time in current-culture text, so calls within the same
                // second share a value.
                string nonce = DateTime.Now.ToString();
                ///API公共请求参数
                string sPostUrl = "https://api-ifsp.sf.global/openapi/api/dispatch";
                //获取access_token
                EncodeDecode encodeDecode = SFGetEncodeDecode();
                //准备构造数据
                Dictionary<string, string> param = new Dictionary<string, string>();
                // A null from SFGetEncodeDecode surfaces here as a NullReferenceException, because
                // this method does not check it.
                param.Add("appKey", encodeDecode.m_sAppKey);
                param.Add("msgType", "GTS_QUERY_TRACK");
                param.Add("token", encodeDecode.m_sToken);
                param.Add("timestamp", timestamp);
                param.Add("nonce", nonce);
                param.Add("lang", "en");
                Dictionary<string, object> param3 = new Dictionary<string, object>();
                #region 查询 数据
                // Each item is dynamic and must expose TrackNO and, for the first item, Tel; a
                // missing member fails at runtime with a binder exception.
                param3.Add("sfWaybillNoList", nos.Select(s => s.TrackNO));
                // Only the first item's phone number is sent, and an empty list sends an empty
                // string.
                param3.Add("phoneNo", nos.FirstOrDefault() != null ? nos.FirstOrDefault().Tel : "");
                #endregion
                string signature = "";
                string msgData = "";
                string str = Newtonsoft.Json.JsonConvert.SerializeObject(param3);
                int iRes = encodeDecode.EncryptMsg(str, timestamp, nonce, out msgData, out signature);
                param.Add("signature", signature);
                //准备请求
                string result = CommonFun.HttpPostData_SF(sPostUrl, msgData, Encoding.UTF8, "application/json", param);
                apiResult apiResult = Newtonsoft.Json.JsonConvert.DeserializeObject<apiResult>(result);
                //decode数据
                if (apiResult.apiResultCode == "0")
                {
                    string Decrypt;

                    int dRes = encodeDecode.DecryptMsg(timestamp, nonce, apiResult.apiResultData, out Decrypt);

                    return Newtonsoft.Json.JsonConvert.DeserializeObject<DecryptMsgResult>(Decrypt);
                }
                return null;
            }
        }

        /// <summary>
        /// 申请面单
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static DecryptMsgResult IECS_PRINT_ORDER(List<string> dic)
        {
            string timestamp = GetTimeStamp();
            string nonce = DateTime.Now.ToString();
            ///API公共请求参数
            string sPostUrl = "https://api-ifsp.sf.global/openapi/api/dispatch";
            //获取access_token
            EncodeDecode encodeDecode = SFGetEncodeDecode();
            //准备构造数据
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("appKey", encodeDecode.m_sAppKey);
            param.Add("msgType", "IUOP_PRINT_ORDER");
            param.Add("token", encodeDecode.m_sToken);
            param.Add("timestamp", timestamp);
            param.Add("nonce", nonce);
            param.Add("lang", "zh-CN");
            Dictionary<string, object> param3 = new Dictionary<string, object>();
            #region 查询 数据
            // Only the first number in the list is used; an empty list sends a null waybillNo.
            param3.Add("printWaybillNoDtoList", new List<object>() { new 
            {                
                waybillNo = dic.FirstOrDefault(),
                addMessage = 1,
            } });
            param3.Add("customerCode", "<SF_CUSTOMER_CODE>");
            // A new GUID is generated for each call, so repeating the request never reuses a
            // requestId.
            param3.Add("requestId", Guid.NewGuid());
            param3.Add("printType", "1");
            param3.Add("fileFormat", "PDF");
            #endregion
            string signature = "";
            string msgData = "";
            string str = Newtonsoft.Json.JsonConvert.SerializeObject(param3);
            int iRes = encodeDecode.EncryptMsg(str, timestamp, nonce, out msgData, out signature);
            param.Add("signature", signature);
            //准备请求
            string result = CommonFun.HttpPostData_SF(sPostUrl, msgData, Encoding.UTF8, "application/json", param);
            apiResult apiResult = Newtonsoft.Json.JsonConvert.DeserializeObject<apiResult>(result);
            //decode数据
            if (apiResult.apiResultCode == "0")
            {
                string Decrypt;

                int dRes = encodeDecode.DecryptMsg(timestamp, nonce, apiResult.apiResultData, out Decrypt);

                return Newtonsoft.Json.JsonConvert.DeserializeObject<DecryptMsgResult>(Decrypt);
            }
            return null;
        }
    }
}
