/*
 * Creates consolidated waybills received through the API, replaces a waybill volume's goods
 * picture, and loads a receivable statement with its detail lists. The create path checks the
 * request, turns codes into ids through the cache and the channel query, and then writes
 * everything through one connection and transaction. It inserts the waybill and links or creates a
 * delivery-express row for each tracking number. It then sets the waybill number, adds fees,
 * writes a first track row and an operation log, and commits. The statement query reads the header
 * row first and fetches receivables and bank accounts only when that row exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// API接收新增运单
        /// </summary>
        public static long AddWayBillByApi_JB(WayBillModelApi wayBillModel, ref string NumberResult, UserSession userSession = null)
        {
            // Every path that returns without throwing replaces this with the new waybill id at
            // the point where the number is assigned.
            long Id = -1;
            try
            {
                // ExpressNo can carry several tracking numbers separated by commas, so it must
                // have at least one non-blank character before it is split.
                if (string.IsNullOrWhiteSpace(wayBillModel.ExpressNo))
                {
                    throw new Exception("快递单号不能为空");
                }
                // For example, "A1, B2" splits into "A1" and " B2"; each piece is trimmed where it
                // is used.
                string[] expressNos = wayBillModel.ExpressNo.Split(',');
                // Builds one named placeholder per number, such as "@ExpressNo0,@ExpressNo1", so
                // each number goes into the IN list as its own parameter.
                string param = string.Join(",", expressNos.Select((no, index) => string.Format("@ExpressNo{0}", index)));
                // These values are trimmed but keep their case, while the per-number lookup
                // further down also upper-cases them.
                SqlParameter[] expressNoParams = expressNos.Select((no, index) => new SqlParameter(string.Format("@ExpressNo{0}", index), no.Trim())).ToArray();//这个快递号列表
                // A number is rejected only when its express row is already linked to a waybill
                // through T_SAL_WAYBILL_E; express rows with no link pass this check and are
                // reused later.
                string checkSql = @"SELECT t1.FID FROM T_SAL_DELIVERYEXPRESS t1 left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID  WHERE FEXPRESSNO IN (" + param + ") AND t5.FWAYBILLID is not null";
                // Any returned row means at least one of the numbers is already on a waybill, so
                // the whole request is refused.
                DataTable chktable = SqlHelper.Query(checkSql, expressNoParams).Tables[0];
                if (chktable.Rows.Count > 0)
                {
                    throw new Exception("已下单的快递单号不能再次下单");
                }
                // Price and quantity are required because they are written into every new express
                // row the loop creates.
                if (!wayBillModel.Price.HasValue)
                {
                    throw new Exception("单价不能为空");
                }

                if (!wayBillModel.QTY.HasValue)
                {
                    throw new Exception("数量不能为空");
                }
                // The goods nature code is turned into its support-info id; an unknown code stops
                // the request before any write.
                SupportInfoModel supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(wayBillModel.GoodsNatureNumber);
                if (supportInfoModel != null)
                {
                    wayBillModel.GoodsNatureId = supportInfoModel.Id;
                }
                else
                {
                    throw new Exception("未找到货物类型编码为" + wayBillModel.GoodsNatureNumber + "的数据");
                }

                // Area and Remarks are optional and are stored as empty strings, but postcode is
                // required along with contact, phone, state, city and address.
                if (string.IsNullOrEmpty(wayBillModel.Consignees) || string.IsNullOrEmpty(wayBillModel.Tel) || string.IsNullOrEmpty(wayBillModel.State)
                    || string.IsNullOrEmpty(wayBillModel.City) || string.IsNullOrEmpty(wayBillModel.Postcode) || string.IsNullOrEmpty(wayBillModel.Address))
                {
                    throw new Exception("地址(联系人、电话、省、市、地址)信息不能为空");
                }
                if (!wayBillModel.TotalDeclaredValue.HasValue)
                {
                    throw new Exception("申报价值不能为空");
                }
                // The first channel matching the number supplies both the channel id and its
                // shipping method id.
                V_ShippingChannelModel shippingChannelModel = CommonDALHelper.QueryShippingChannel(new V_ShippingChannelModel() { Number = wayBillModel.ShippingChannelNumber }).FirstOrDefault();

                if (shippingChannelModel != null)
                {
                    wayBillModel.ShippingChannelId = shippingChannelModel.Id;
                    wayBillModel.ShippingMethodId = shippingChannelModel.ShippingMethodId;
                }
                else
                {
                    throw new Exception("未找到出货渠道编码为" + wayBillModel.ShippingChannelNumber + "的数据");
                }

                // The port code is resolved through the same support-info cache as the goods
                // nature, and its error message calls it a two-letter country code.
                supportInfoModel = CommonCache.GetSupportInfoBySupportInfoNumber(wayBillModel.PortNumber);
                if (supportInfoModel != null)
                {
                    wayBillModel.PortId = supportInfoModel.Id;
                }
                else
                {
                    throw new Exception("未找到国家二字编码为" + wayBillModel.PortNumber + "的数据");
                }

                // Holds the affected-row count of the latest Execute only; each statement
                // overwrites it, and it is not returned.
                int result = 0;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Only the first tracking number stays on the model; all of them, this one
                    // included, are linked in the loop below.
                    wayBillModel.ExpressNo = expressNos[0];
                    // Every API waybill is stored with this fixed order type and starting status.
                    wayBillModel.OrderType = "集运运单";
                    wayBillModel.Status = "未到齐";
                    //以下判断生成数据及处理
                    if (!wayBillModel.InsuranceCost.HasValue)
                    {
                        wayBillModel.InsuranceCost = 0;
                    }
                    if (!wayBillModel.TotalDeclaredValue.HasValue)
                    {
                        wayBillModel.TotalDeclaredValue = 0;
                    }
                    if (wayBillModel.PaymentMethod == null)
                    {
                        wayBillModel.PaymentMethod = "0";
                    }
                    if (!wayBillModel.ActualDeclaredValue.HasValue)
                    {
                        wayBillModel.ActualDeclaredValue = 0;
                    }
                    wayBillModel.GoodsNatureId = wayBillModel.GoodsNatureId.HasValue == false ? 0 : wayBillModel.GoodsNatureId;
                    CustomerModel cusModel = new CustomerModel() { Id = wayBillModel.CustomerId };
                    // The customer lookup sets the company and marks; Company is parsed with
                    // int.Parse, so a value that is not numeric throws before the transaction
                    // starts.
                    List<V_CustomerModel> cusList = CustomerDALHelper.QueryCustomer(cusModel);

                    if (cusList != null && cusList.Count > 0)
                    {
                        wayBillModel.CompanyId = int.Parse(cusList[0].Company);
                        wayBillModel.Marks = cusList[0].Number;
                    }
                    else
                    {
                        // With no matching customer the company falls back to 1, and Marks keeps
                        // any value it already had, or becomes empty at insert.
                        wayBillModel.CompanyId = 1;
                    }
                    // For example, DeclareName "Shoes" and QTY 3 give "Shoes*3", which is used as
                    // the goods name of newly created express rows.
                    wayBillModel.GoodsName = wayBillModel.DeclareName + "*" + wayBillModel.QTY;
                    // Weight is zero here, so new express rows and their volume rows start with
                    // weight 0.
                    wayBillModel.Weight = 0;
                    conn.Open();
                    // All writes from here on share this transaction, so nothing is kept until
                    // Commit. An exception before that leaves it uncommitted, and disposing the
                    // connection rolls it back.
                    IDbTransaction tran = conn.BeginTransaction();
                    // The waybill key is supplied explicitly in the insert rather than generated
                    // by the table.
                    long waybillId = getWaybillId();

                    // The shipping method and channel supplier come from the channel entry table
                    // by channel id, and the stock is the first warehouse with FFORBIDSTATUS 0.
                    // The creation date comes from the server clock.
                    string sql = @"INSERT INTO T_SAL_WayBill (FID,fConsignees,fState,fCity,fArea,fTel,fPortId,fPostcode,fAddress,fShippingChannelId,fRemarks,FSTATUS,FORDERTYPE,FCREATEDATE,FSHIPPINGMETHODID,fGoodsNatureId,FMARKS,fChannelSupplierId,FSTOCKID,FCompanyId,FCUSTOMERID,FTotalDeclaredValue,FPAYMENTMETHOD,FACTUALDECLAREDVALUE) 
                                    VALUES (@Id,@Consignees,@State,@City,@Area,@Tel,@PortId,@Postcode,@Address,@ShippingChannelId,@Remarks,@Status,@OrderType,getdate(),(select top 1 FSHIPPINGMETHODID from T_BD_SHIPPINGCHANNELENTRY where fid=@ShippingChannelId),@GoodsNatureId,@Marks,(select top 1 fChannelSupplierId from T_BD_SHIPPINGCHANNELENTRY where fid=@ShippingChannelId),(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0),@CompanyId,@CustomerId,@TotalDeclaredValue,@PaymentMethod,@ActualDeclaredValue);";
                    result = conn.Execute(sql, new
                    {
                        Id = waybillId,
                        Consignees = wayBillModel.Consignees,
                        State = wayBillModel.State,
                        City = wayBillModel.City,
                        Area = wayBillModel.Area ?? "",
                        Tel = wayBillModel.Tel,
                        PortId = wayBillModel.PortId,
                        Postcode = wayBillModel.Postcode,
                        Address = wayBillModel.Address,
                        ShippingChannelId = wayBillModel.ShippingChannelId,
                        Remarks = wayBillModel.Remarks ?? "",
                        Status = wayBillModel.Status,
                        OrderType = wayBillModel.OrderType,
                        GoodsNatureId = wayBillModel.GoodsNatureId,
                        Marks = wayBillModel.Marks ?? "",
                        CompanyId = wayBillModel.CompanyId,
                        CustomerId = wayBillModel.CustomerId,
                        TotalDeclaredValue = wayBillModel.TotalDeclaredValue,
                        PaymentMethod = wayBillModel.PaymentMethod,
                        ActualDeclaredValue = wayBillModel.ActualDeclaredValue
                    }, transaction: tran);
                    // The same id is used as the return value, as the text for the waybill number,
                    // and as the key in the link and track inserts.
                    wayBillModel.Id = waybillId;
                    string id = wayBillModel.Id.ToString();
                    Id = wayBillModel.Id.Value;
                    NumberResult = "";
                    // Each tracking number either reuses an existing express row or gets a new
                    // one, and in both cases is linked to this waybill.
                    foreach (string expressNo in expressNos)
                    {
                        sql = @"select FID from T_SAL_DELIVERYEXPRESS where fExpressNO = @ExpressNo;";
                        // QueryFirstOrDefault<int> returns 0 when no row matches, so 0 means the
                        // number has no express row yet.
                        var expressId = conn.QueryFirstOrDefault<int>(sql, new { ExpressNo = expressNo.Trim().ToUpper() }, transaction: tran);
                        if (expressId > 0)
                        {
                            // The link insert is appended to the lookup query, so the batch runs
                            // the select again and then inserts the T_SAL_WAYBILL_E row.
                            sql = sql + @"INSERT INTO T_SAL_WAYBILL_E (FWAYBILLID,FEXPRESSID) VALUES (" + wayBillModel.Id + "," + expressId + ");";
                            result = conn.Execute(sql, new { ExpressNo = expressNo.Trim().ToUpper() }, transaction: tran);
                        }
                        else
                        {
                            // A new express row gets fixed status values, shares the waybill's
                            // company and customer, and is placed in the first active warehouse;
                            // SCOPE_IDENTITY returns its new key.
                            sql = @"INSERT INTO T_SAL_DELIVERYEXPRESS (fExpressNO,FCREATEDATE,FSTORAGEDATE,FSTATUS,FISORDER,FPCS,FCOMPANYID,FCUSTOMERID,FWEIGHT,FTYPE,FSTOCKID,FGoodsValue,fGoodsName) VALUES (@ExpressNo,getdate(),getdate(),'待入库','已下单',@QTY,@CompanyId,@CustomerId,@Weight,'一件代发',(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0),@Price,@GoodsName);SELECT SCOPE_IDENTITY();";
                            int waybillexpressId = conn.QueryFirstOrDefault<int>(sql, new
                            {
                                ExpressNo = expressNo.Trim().ToUpper(),
                                QTY = wayBillModel.QTY,
                                CompanyId = wayBillModel.CompanyId,
                                CustomerId = wayBillModel.CustomerId,
                                Weight = wayBillModel.Weight,
                                Price = wayBillModel.Price,
                                GoodsName = wayBillModel.GoodsName
                            }, transaction: tran);

                            // The new express row also gets a volume row with the zero weight and
                            // quantity 1, and the link row is added in the same batch.
                            sql = @"INSERT INTO T_SAL_DELIVERYEXPRESS_V (FEXPRESSID,FWEIGHT,FQTY) VALUES (" + waybillexpressId + "," + wayBillModel.Weight + ",'1');";
                            sql = sql + @"INSERT INTO T_SAL_WAYBILL_E (FWAYBILLID,FEXPRESSID) VALUES (" + wayBillModel.Id + "," + waybillexpressId + ");";
                            result = conn.Execute(sql, transaction: tran);
                        }

                    }
                    // The waybill number is the id as text, with a DGJ prefix for one specific
                    // login company. For example, id 12345 gives "12345" or "DGJ12345", and the
                    // caller receives it through NumberResult.
                    sql = "";
                    if (userSession != null && userSession.LoginCompany == "大管家")
                    {
                        NumberResult = "DGJ" + id;
                        sql = sql + " update T_SAL_WayBill set FNUMBER='" + "DGJ" + id + "' where fid='" + wayBillModel.Id + "';";
                    }
                    else
                    {
                        NumberResult = id;
                        sql = sql + " update T_SAL_WayBill set FNUMBER='" + id + "' where fid='" + wayBillModel.Id + "';";
                    }
                    // The number is written after the insert because it is built from the id
                    // assigned above.
                    result = conn.Execute(sql, transaction: tran);

                    // Fees are added on the same connection and transaction, so they are committed
                    // or dropped together with the waybill.
                    var boolmethod = AddWaybillFee(wayBillModel, tran, conn, userSession);

                    // The first track status is the support-info entry numbered EIBF; its Id is
                    // read directly, so that entry must be present in the cache.
                    var trackdefault = CommonCache.GetSupportInfoBySupportInfoNumber("EIBF").Id;
                    string trackInsertWayBillSql = string.Format(@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                values (@WayBillId,@TrackId,@CreaterID,getdate());SELECT SCOPE_IDENTITY();");
                    // CreaterID is null when no session is passed; SCOPE_IDENTITY returns the new
                    // track row's key.
                    int BusFileId = conn.QueryFirstOrDefault<int>(trackInsertWayBillSql, new { WayBillId = Id, TrackId = trackdefault, CreaterID = userSession?.UserId }, transaction: tran);

                    //日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = string.Format("API接收新增运单{0}", wayBillModel.Id),
                        JsonData = ""
                    }, conn, tran);
                    // The operation log is written on the same connection and transaction just
                    // before this commit, so it is saved together with the waybill, links, fees
                    // and track row.
                    tran.Commit();
                    // The success log is written only after a successful commit, and it records
                    // the model with the ids it resolved.
                    logger.Info("API接收新增运单" + JsonConvert.SerializeObject(wayBillModel));
                }
            }
            catch (Exception ex)
            {
                // Every validation or database failure is passed on to the caller; no partial
                // result is returned.
                throw ex;
            }
            return Id;
        }

        /// <summary>
        /// Replaces the goods picture on one waybill volume row chosen by id, and reports whether a
        /// row was changed.
        /// </summary>
        public static bool UpdateWaybillGoodsImage(UserSession userSession, WayBillVolumeModel wayBillVolume)
        {
            bool result = false;
            try
            {
                // A missing id or an id below 1 is rejected before any connection is opened.
                if (wayBillVolume.Id == null || wayBillVolume.Id < 1)
                {
                    throw new Exception(string.Format("请传入Id"));
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"update  T_SAL_WAYBILL_V set FPicture=@Picture where FID = @Id;");
                    var resultinfo = conn.Execute(sql, new { Id = wayBillVolume.Id, Picture = wayBillVolume.Picture });

                    // Zero affected rows, such as for an id with no row, gives false and an error
                    // log rather than an exception.
                    result = resultinfo > 0;
                    if (result)
                    {
                        logger.Info("修改货物图片成功，参数：" + StringUtils.JsonToString(wayBillVolume) + "修改人：" + StringUtils.JsonToString(userSession));
                    }
                    else
                    {
                        logger.Error("修改货物图片失败，参数：" + StringUtils.JsonToString(wayBillVolume) + "修改人：" + StringUtils.JsonToString(userSession));
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Loads a statement header by id and then its receivables and bank accounts. An id with no
        /// row returns null, because the query result replaces the object created first.
        /// </summary>
        public static WaybillReceivableDetails QueryWayBillStatementById(UserSession userSession, string Id)
        {
            WaybillReceivableDetails result = new WaybillReceivableDetails();
            // A blank id is refused before connecting.
            if (string.IsNullOrWhiteSpace(Id))
            {
                throw new Exception("请传入对账单Id");
            }

            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    // UnverifiedAmount treats a missing amount or write-off as 0; for example,
                    // amount 500 with no write-off gives 500. Style 23 formats dates as
                    // yyyy-mm-dd.
                    sql = @"select t1.FID StatementId,t1.FAccountPeriod AccountPeriod,t1.FCUSTOMERID CustomerId,t4.FNUMBER as CustomerNumber,t1.FREMARKS Remarks
                                              ,t4.FNAME as CustomerName,t1.FAMOUNT Amount,CONVERT(nvarchar,t1.FCREATEDATE,23) as StorageDate,t1.FStatus Status
                                            ,t1.FCURRENCYID CurrencyId,t5.FNAME CurrencyName,t5.FNUMBER CurrencyNumber,t5.FSysmBOL SysmBOL 
                                            ,t1.FNUMBER StatementNumber,t1.FWriteoffAmount WriteoffAmount,isnull(t1.FAMOUNT,0)-isnull(t1.FWriteoffAmount,0) UnverifiedAmount
                                            from T_AR_STATEMENT t1  left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID
                                            left join T_BD_CURRENCY t5 on t1.FCURRENCYID = t5.FID
                                        where  t1.FId=@Id
                                        order by t1.FCREATEDATE;";
                    // The id is sent as a string parameter and compared with FId on the server;
                    // only the first row is mapped.
                    result = con.QueryFirstOrDefault<WaybillReceivableDetails>(sql, new { Id = Id });
                    // The detail lists are loaded only when a header row was found, so they are
                    // not filled for an unknown id.
                    if (result != null)
                    {
                        result.ReceivableList = new List<ReceivableInfoModel>();
                        // Selects receivables linked to the statement through
                        // T_AR_STATEMENTRECEIVABLE. InsideNo is the receivable's container number,
                        // or, when that is blank, the comma-joined numbers of every container
                        // linked to its waybill, with STUFF removing the leading comma. ReceiptIds
                        // joins receipt ids the same way.
                        sql = string.Format(@"select t1.FNUMBER Number,t1.FID Id,t1.FWAYBILLID WayBillId,t1.FWriteoffStatus WriteoffStatus,t1.FAMOUNT Amount,t1.FUnitPrice UnitPrice
                                                ,t1.FAUDITSTATUS AuditStatus,t1.FREMARKS Remarks,t1.FCURRENCYID CurrencyId,t1.FCHARGEQUANTITY ChargeQuantity,t8.FQTY Qty,t8.FVolume Volume,t8.FGoodsName GoodsName,t8.FRemarks BillRemarks
                                                ,t2.FNAME CurrencyName,t2.FNUMBER CurrencyNumber,t2.FSysmBOL SysmBOL,t1.FWriteoffAmount WriteoffAmount
                                                ,t1.FExpenseTypeId ExpenseTypeId,t3.FNAME ExpenseTypeName,t10.FNUMBER StatementNumber
                                                ,t4.FCURRENCYID CustomerCurrencyId,t5.FNAME CustomerCurrencyName,t5.FNUMBER CustomerCurrencyNumber,t5.FSysmBOL CustomerSysmBOL,t1.FBaseCurrencyAmount AS BaseCurrencyAmount,t1.FExchangeRate AS ExchangeRate
                                                ,t1.FCHARGEUNIT ChargeUnit,t6.FName ChargeUnitName,CONVERT(nvarchar,t8.FStorageDate,23) StorageDate,CONVERT(nvarchar,container.FLoadingDate,23) LoadingDate,t1.FCalculateType AS CalculateType
                                                ,CONVERT(nvarchar,t1.FCreateDate,23) as CreateDate--,CONVERT(nvarchar,t8.FDeliveryDate,23) DeliveryDate
                                                ,t8.FSTATUS WayBillStatus,t8.FNUMBER WayBillNumber,t11.ReceiptIds,t8.FTel as Tel,
                                                  ( case when isnull(container.FINSIDENO,'')='' then STUFF(
                                                    (
                                                    SELECT
                                                      ',' + sc.FINSIDENO 
                                                    FROM
                                                      T_SAL_CONTAINER_W scw
                                                      LEFT JOIN T_SAL_CONTAINER sc ON sc.FID = scw.FCONTAINERID 
                                                    WHERE
                                                      scw.FWAYBILLID = t8.FID FOR XML PATH ( '' ) 
                                                    ),
                                                    1,
                                                    1,
                                                    '' 
                                                  ) else container.FINSIDENO end) AS InsideNo
                                                from T_AR_RECEIVABLE t1 left join T_BD_CURRENCY t2 on t1.FCURRENCYID = t2.FID
                                                left join T_BD_SUPPORTINFO t3 on t1.FExpenseTypeId=t3.FID
                                                left join T_BD_CUSTOMER t4 on t1.FCUSTOMERID=t4.FID 
                                                left join T_BD_CURRENCY t5 on t4.FCURRENCYID = t5.FID
                                                left join T_BD_SUPPORTINFO t6 on t1.FCHARGEUNIT=t6.FID
                                                left join T_AR_STATEMENTRECEIVABLE t7 on t7.FRECEIVABLEID=t1.FId
                                                left join T_AR_STATEMENT t10 on t10.FId=t7.FSTATEMENTID
                                                left join T_SAL_WAYBILL t8 on t8.FId=t1.FWAYBILLID
                                                left join T_SAL_CONTAINER container on container.FID = t1.FCONTAINERID
                                                --left join T_SAL_WAYBILL_STATISTICS t9 on t8.FID=t9.FWAYBILLID
												  left join (select FRECEIVABLEID, STUFF((select ','+CONVERT(varchar,FID) from dbo.T_AR_RECEIVABLE_R b where a.FRECEIVABLEID = b.FRECEIVABLEID  for xml path('')),1,1,'') as ReceiptIds
				                                from  T_AR_RECEIVABLE_R a group by a.FRECEIVABLEID) t11 on t1.Fid=t11.FRECEIVABLEID 
                                                where t7.FStatementId={0} ", result.StatementId);
                        // The statement id placed in the query comes from the header row just
                        // read, not directly from the caller's string.
                        result.ReceivableList = con.Query<ReceivableInfoModel>(sql, buffered: true).ToList();
                        result.BankAccountList = new List<BankAccountModel>();
                        // Bank accounts are linked to the statement through T_AR_STATEMENT_BANK,
                        // again keyed by the header's StatementId.
                        sql = string.Format(@"select Id,BankName,CreateDate,BankDescribe,BankImage,Seq,CustomerShow
                                                   ,CurrencyName,CurrencyId,Balance from V_BD_BankAccount a
                                                   left join T_AR_STATEMENT_BANK asb on asb.FACCOUNTID=a.Id where asb.FStatementId={0} ", result.StatementId);
                        result.BankAccountList = con.Query<BankAccountModel>(sql, buffered: true).ToList();
                    }
                }

            }
            catch (Exception ex)
            {
                // Query failures are passed on to the caller unchanged in type.
                throw ex;
            }
            // The header with both lists, or null when the statement was not found.
            return result;
        }
    }
}
