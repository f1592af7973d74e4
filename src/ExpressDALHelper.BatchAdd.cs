/*
 * Saves a batch of parcel tracking numbers as forecast delivery records for one customer inside a
 * single SQL Server transaction, then reports each number's resulting status. BatchAddExpress
 * first validates the input and rejects numbers repeated within the batch. For each number it then
 * applies per-login-company rules that decide whether an existing record blocks it. It then
 * inserts a new T_SAL_DELIVERYEXPRESS row or updates the existing one, and rewrites its product
 * rows in T_SAL_DELIVERYEXPRESS_P. The session's Company and the batch model's GoodsName are
 * changed in place during the loop, so later items and the caller see those values. The
 * transaction is committed only after every item passes; any exception aborts the batch, is logged
 * with the submitted data and rethrown.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// Returns the stored rows whose numbers match the submitted list, each with a status
        /// computed after commit. It throws instead of returning on any validation or database
        /// failure.
        /// </summary>
        public static List<ExpressModel> BatchAddExpress(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            // Stays empty unless the final status query runs, and is returned only on the success
            // path.
            List<ExpressModel> resultList = new List<ExpressModel>(); //用于返回保存结果
            // Declared outside the try so it exists before the connection opens. It is committed
            // once, after the loop.
            IDbTransaction trans = null;
            try
            {
                // CustomerId must be present even when CompanyId is supplied, because the result
                // query compares each record's customer against it.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0 || batchExpressModel.CustomerId == null)
                {
                    throw new Exception("传入参数不对，快递信息和客户信息不能够为空！");
                }

                // Duplicates are judged on the values returned by UpdateExpressNO, not on the raw
                // input, and are rejected before any database work. For example, if entries one
                // and three both come out as text T, GroupBy keys T once and the message lists T a
                // single time.
                var expressNoList = batchExpressModel.ExpressCollection.Select(x => UpdateExpressNO(x, userSession)).ToList();
                // 使用 GroupBy 方法将 expressNoList 中的相同单号分组
                List<string> duplicates = expressNoList.GroupBy(x => x)
                     .Where(x => x.Count() > 1)  // 过滤出那些分组后数量大于 1 的结果，即重复的单号
                     .Select(x => x.Key)         // 投影为分组的键，即重复的单号
                     .ToList();                  // 将结果转换为列表
                if (duplicates != null && duplicates.Count > 0)
                {
                    throw new Exception(string.Format("快递单号不允许重复提交，重复单号为：{0}", string.Join(";", duplicates.ToArray())));
                }

                // The connection is disposed at the end of this block. If an exception leaves it
                // before Commit, the transaction's work is not kept.
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (cn.State == ConnectionState.Closed) cn.Open();
                    // Every command below passes trans, which SqlClient requires for commands on a
                    // connection that has an open local transaction.
                    trans = cn.BeginTransaction();

                    string sql = string.Empty;
                    //进行导入和更新提交的快递
                    foreach (var item in batchExpressModel.ExpressCollection)
                    {
                        // Blank entries are skipped here. They still took part in the duplicate
                        // check, and they still appear in the final status query and the
                        // post-commit push.
                        if (item.Trim() == "")
                        {
                            continue;
                        }

                        // Default status for new rows; one login company receives parcels straight
                        // into stock instead. Only the insert path uses this value, not the update
                        // paths.
                        var expressFStatus = ExpressStatus.Waitstock;
                        if (userSession.LoginCompany == "优速")
                        {
                            expressFStatus = ExpressStatus.Instock;
                        }

                        // Finds an existing record that is already locked: picked (FSTATUS '已拣货'),
                        // ordered (FISORDER '已下单') or already assigned to a customer.
                        sql = $"select FID as Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO and (FSTATUS ='已拣货'  or FISORDER='已下单' or isnull(FCUSTOMERID,0)>0);";
                        ExpressModel repeatExpress_Single = cn.QueryFirstOrDefault<ExpressModel>(sql, new { ExpressNO = UpdateExpressNO(item, userSession, cn, trans) }, trans);
                        // A locked record blocks only when the batch holds more than one number. A
                        // single-number submission falls through to the later checks instead.
                        if (repeatExpress_Single != null)
                        {
                            //客户为自己的，可直接继前面修改
                            if (batchExpressModel.ExpressCollection.Count > 1)
                            {
                                // LastIndexOf on the literal tests whether the login company text
                                // occurs inside it. A result of -1 means it does not, so login
                                // companies found in the first literal are never blocked here.
                                if (("艺达".LastIndexOf(userSession.LoginCompany) == -1))
                                {
                                    // Companies outside the second comma-separated list are
                                    // blocked outright. Companies in it are blocked only when the
                                    // record belongs to a different positive customer: stored
                                    // customer 7 against batch customer 9 throws, while a stored
                                    // 0, null or 9 passes.
                                    if (("豪亿,派达兴,瑞速达").LastIndexOf(userSession.LoginCompany) == -1 || (repeatExpress_Single.CustomerId != null && repeatExpress_Single.CustomerId > 0 && repeatExpress_Single.CustomerId != batchExpressModel.CustomerId))
                                        throw new Exception(string.Format("快递单号{0}已预报。", item.Trim().ToUpper()));
                                }
                            }
                        }

                        //这里要确保一单号只能被一个客户添加
                        if (userSession.LoginCompany == "大管家")
                        {
                            // For this login company, any existing record with the number blocks
                            // it, whatever its status or customer.
                            sql = @" select FID Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO;";
                            var ct = cn.QueryFirstOrDefault<ExpressModel>(sql, new { ExpressNO = UpdateExpressNO(item, userSession, cn, trans) }, trans);
                            if (ct != null)
                            {
                                throw new Exception(string.Format("快递单号{0}已预报。", item.Trim().ToUpper()));
                            }
                        }
                        // Filled only when the customer is looked up below, and written to FMARKS.
                        // It therefore stays empty whenever CompanyId is supplied.
                        string customerNumber = "";
                        string stockId = batchExpressModel.StockId;

                        if (!string.IsNullOrWhiteSpace(batchExpressModel.CompanyId))
                        {
                            // Overwrites the shared session's company, which then drives the
                            // warehouse lookup and FCOMPANYID. The change remains after this
                            // method returns.
                            userSession.Company = Convert.ToInt32(batchExpressModel.CompanyId);
                        }
                        else if (batchExpressModel.CustomerId != null && batchExpressModel.CustomerId > 0)
                        {
                            // Runs again for every tracking number because it sits inside the
                            // loop. The customer's company becomes the session company, and the
                            // customer's number becomes the FMARKS value.
                            var customer = cn.QueryFirstOrDefault<CustomerModel>($"select FCompany as Company,FNUMBER as Number from T_BD_Customer where FId={batchExpressModel.CustomerId}", null, trans);
                            userSession.Company = Convert.ToInt32(customer.Company);
                            customerNumber = customer.Number;
                        }

                        // A warehouse is chosen automatically only when none was given or the
                        // given id parses to zero or less. Text that is not a number skips this
                        // lookup.
                        if (string.IsNullOrWhiteSpace(stockId) || (int.TryParse(stockId, out int lstockId) && lstockId <= 0))
                        {
                            var warehouseList = WarehouseDALHelper.QueryWarehouse(new WarehouseModel() { CompanyId = Convert.ToInt32(userSession.Company) }, userSession).ToList();
                            // With several warehouses, three login companies must choose one
                            // explicitly, and all others get the first warehouse returned. With
                            // none, stockId stays as it was and the insert stores null.
                            if (warehouseList != null && warehouseList.Count > 1)
                            {
                                if (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "603" || userSession.LoginCompany == "利昇")
                                {
                                    throw new Exception(string.Format("请选择仓库信息"));
                                }
                                stockId = warehouseList[0].Id.ToString();
                            }
                            else if (warehouseList != null && warehouseList.Count == 1)
                            {
                                stockId = warehouseList[0].Id.ToString();
                            }
                        }

                        // This lookup keys on the trimmed upper-case number, not on the
                        // UpdateExpressNO value used by the earlier checks and the insert.
                        sql = $"select FID as Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO;";
                        ExpressModel existExpress = cn.QueryFirstOrDefault<ExpressModel>(sql, new { ExpressNO = item.Trim().ToUpper() }, trans);
                        // The cut changes the batch model itself, so it takes effect on the first
                        // item and does nothing afterwards.
                        if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName) && batchExpressModel.GoodsName.Length > 200)
                        {
                            //存储的字段只有200个长度
                            batchExpressModel.GoodsName = batchExpressModel.GoodsName.Substring(0, 200);
                        }
                        // Receives the identity from SCOPE_IDENTITY, so the product rows and the
                        // log can point at the new record.
                        int expressId = 0;
                        if (existExpress == null) //如果没有该单号就添加进去
                        {
                            // Inserts the row and returns the new FID in one round trip. FTYPE
                            // defaults to the self-mailed parcel label when Type is blank, and
                            // StockId becomes null when it is blank or not positive.
                            expressId = cn.QueryFirstOrDefault<int>($@"insert T_SAL_DELIVERYEXPRESS(FCUSTOMERID,FEXPRESSNO,FSTATUS,FCREATERID,FEXPRESSTYPE,
                                                                                        FISFORECAST,FEXPRESSCOMPANY,FISOPEN,FREMARKS,FCOMPANYID,FMARKS,FPCS,FGOODSNAME,FGOODSVALUE,FGOODSNATUREID,FSTOCKID,FTYPE)
                                                                                        values(@CustomerId,@ExpressNO,@Status,@CreaterId,@ExpressType,@IsForecast,@ExpressCompany,@IsOpen,@Remarks,
                                                                                        @CompanyId,@Marks,@PCS,@GoodsName,@GoodsValue,@GoodsNatureId ,@StockId,@type);
                                                                                        SELECT SCOPE_IDENTITY();",
                                new
                                {
                                    type = string.IsNullOrWhiteSpace(batchExpressModel.Type) ? "自寄包裹" : batchExpressModel.Type,
                                    ExpressNO = UpdateExpressNO(item, userSession, cn, trans),
                                    Status = expressFStatus,
                                    CreaterId = userSession.UserId,
                                    CustomerId = batchExpressModel.CustomerId,
                                    IsForecast = 1, //前台预报
                                    ExpressType = "小件货", //输入的都默认为小件货
                                    Marks = customerNumber,
                                    CompanyId = userSession.Company,
                                    ExpressCompany = batchExpressModel.ExpressCompany,
                                    IsOpen = batchExpressModel.IsOpen,
                                    Remarks = batchExpressModel.Remarks ?? "",
                                    PCS = batchExpressModel.PCS ?? 1,
                                    GoodsName = batchExpressModel.GoodsName ?? "",
                                    GoodsValue = batchExpressModel.GoodsValue ?? 0,
                                    GoodsNatureId = batchExpressModel.GoodsNatureId ?? 0,
                                    StockId = (string.IsNullOrWhiteSpace(stockId) || Convert.ToInt32(stockId) <= 0) ? null : stockId,
                                }, trans);
                            // When products are supplied, the goods name is cleared and rebuilt
                            // from them. Because the model is shared, the rebuilt name also
                            // carries over to later items in the batch.
                            if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                            {
                                batchExpressModel.GoodsName = "";
                                foreach (var item2 in batchExpressModel.ProductCollection)
                                {
                                    cn.Execute("insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);", new
                                    {
                                        ExpressId = expressId,
                                        ProductName = item2.ProductName,
                                        UnitPrice = item2.UnitPrice,
                                        QTY = item2.QTY
                                    }, trans);
                                }
                                // c counts named products. Reaching the third stops the loop
                                // before appending it, so at most two names are used; the loop
                                // also stops once the text reaches 50 characters.
                                int c = 0;
                                string goodsName = "";
                                for (int i = 0; i < batchExpressModel.ProductCollection.Count; i++)
                                {
                                    if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[i].ProductName))
                                    {
                                        c++;
                                        if (c == 3)
                                        {
                                            break;
                                        }
                                        // Example: products Shoe qty 2, Hat qty 1 and Bag qty 3
                                        // build "Shoe*2,Hat*1," and the loop stops at Bag.
                                        // Dropping the last character then gives "Shoe*2,Hat*1".
                                        goodsName = goodsName + batchExpressModel.ProductCollection[i].ProductName + "*" + batchExpressModel.ProductCollection[i].QTY + ",";
                                        if (goodsName.Length >= 50)
                                        {
                                            break;
                                        }
                                    }
                                }
                                //最后变量赋值，从多产品组装数据
                                if (!string.IsNullOrWhiteSpace(goodsName))
                                {
                                    // Drops the trailing comma that each appended entry leaves
                                    // behind.
                                    batchExpressModel.GoodsName = goodsName.Substring(0, goodsName.Length - 1);
                                }
                            }
                            //不用管是否添加成功，已经写了操作日志
                            CommonDALHelper.WriteOperateLog(new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = expressId,
                                TableName = DBTableName.DeliveryExpress,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Batch,
                                Contents = $"快递{item}预报"
                            });

                            // Skipped when the products produced no named entry, which leaves the
                            // name inserted above. Otherwise the assembled summary replaces it.
                            if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName))
                            {
                                sql = "update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;";
                                cn.Execute(sql, new { GoodsName = batchExpressModel.GoodsName, Id = expressId }, trans);
                            }
                        }
                        else
                        {
                            // The existing record may be updated only when it has no customer or
                            // already belongs to this batch's customer. The update's WHERE clause
                            // repeats that test and also skips picked or ordered records, so such
                            // a row is left unchanged without an error.
                            if (existExpress.CustomerId == null || ((existExpress.CustomerId.Value == 0 || existExpress.CustomerId.Value == batchExpressModel.CustomerId)))
                            {
                                sql = string.Format("update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId,FCOMPANYID=@CompanyId,FMARKS = @Marks,FPCS=@PCS,FGOODSNAME=@GoodsName,FGOODSVALUE=@GoodsValue\r\n                                 ,FISFORECAST=1,FEXPRESSCOMPANY=@ExpressCompany,FISOPEN=@IsOpen,FREMARKS=@Remarks where FID=@Id and FSTATUS<>'已拣货' and FISORDER<>'已下单' and (isnull(FCUSTOMERID,0)<=0 or FCUSTOMERID=@CustomerId);");
                                cn.Execute(sql, new
                                {
                                    Id = existExpress.Id,
                                    CustomerId = batchExpressModel.CustomerId,
                                    ExpressCompany = batchExpressModel.ExpressCompany ?? "",
                                    IsOpen = batchExpressModel.IsOpen ?? 0,
                                    Remarks = batchExpressModel.Remarks ?? "",
                                    CompanyId = userSession.Company,
                                    Marks = customerNumber,
                                    PCS = batchExpressModel.PCS ?? 1,
                                    GoodsName = batchExpressModel.GoodsName ?? "",
                                    GoodsValue = batchExpressModel.GoodsValue ?? 0,
                                }, trans);

                                //更新前先删除快递相关的产品
                                if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                                {
                                    // Products are replaced only when new ones are supplied.
                                    // Without them, the old product rows stay, along with the
                                    // goods name written by the update.
                                    cn.Execute("delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;", new { Id = existExpress.Id }, trans);
                                    batchExpressModel.GoodsName = "";
                                    foreach (var item2 in batchExpressModel.ProductCollection)
                                    {
                                        cn.Execute("insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);", new
                                        {
                                            ExpressId = existExpress.Id,
                                            ProductName = item2.ProductName,
                                            UnitPrice = item2.UnitPrice,
                                            QTY = item2.QTY
                                        }, trans);
                                    }
                                    // Unlike the insert path, every named product is included
                                    // here. Whenever the text reaches 99 characters it is cut to
                                    // 99, so the summary never grows past that before the final
                                    // character is dropped.
                                    int c = 0;
                                    string goodsName = "";
                                    foreach (var item2 in batchExpressModel.ProductCollection)
                                    {
                                        if (!string.IsNullOrWhiteSpace(item2.ProductName))
                                        {
                                            c++;
                                            goodsName = goodsName + item2.ProductName + "*" + item2.QTY + ",";
                                            if (goodsName.Length >= 99)
                                            {
                                                goodsName = goodsName.Substring(0, 99);
                                            }
                                        }
                                    }
                                    //最后变量赋值，从多产品组装数据
                                    if (!string.IsNullOrWhiteSpace(goodsName))
                                    {
                                        // Removes the last character, which is the trailing comma
                                        // unless the 99-character cut fell elsewhere. For example,
                                        // "Shoe*2,Hat*1," becomes "Shoe*2,Hat*1".
                                        batchExpressModel.GoodsName = goodsName.Substring(0, goodsName.Length - 1);
                                    }

                                    if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName))
                                    {
                                        sql = "update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;";
                                        cn.Execute(sql, new { GoodsName = batchExpressModel.GoodsName, Id = existExpress.Id }, trans);
                                    }

                                    // On this path the log is written only when products were
                                    // supplied.
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                                    {
                                        UserId = userSession.UserId,
                                        BillId = existExpress.Id,
                                        TableName = DBTableName.DeliveryExpress,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.Batch,
                                        Contents = $"快递{item}预报时修改"
                                    });
                                }
                            }
                            else
                            {
                                // One login company may take over a record owned by another
                                // customer. This update has no status or customer guard and always
                                // writes the log and an info line.
                                if (userSession.LoginCompany == "艺达")
                                {
                                    cn.Execute(@"
                                    UPDATE T_SAL_DELIVERYEXPRESS
                                    SET 
                                        FCUSTOMERID = @CustomerId,
                                        FCOMPANYID = @CompanyId,
                                        FMARKS = @Marks,
                                        FPCS = @PCS,
                                        FGOODSNAME = @GoodsName,
                                        FGOODSVALUE = @GoodsValue,
                                        FISFORECAST = 1,
                                        FEXPRESSCOMPANY = @ExpressCompany,
                                        FISOPEN = @IsOpen,
                                        FREMARKS = @Remarks
                                    WHERE FID = @Id
                                ",
                                    new
                                    {
                                        Id = existExpress.Id,
                                        CustomerId = batchExpressModel.CustomerId,
                                        CompanyId = userSession.Company,
                                        Marks = customerNumber,
                                        PCS = batchExpressModel.PCS ?? 1,
                                        GoodsName = batchExpressModel.GoodsName ?? "",
                                        GoodsValue = batchExpressModel.GoodsValue ?? 0,
                                        ExpressCompany = batchExpressModel.ExpressCompany ?? "",
                                        IsOpen = batchExpressModel.IsOpen ?? 0,
                                        Remarks = batchExpressModel.Remarks ?? "",
                                    }, trans);
                                    //不用管是否添加成功，已经写了操作日志
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                                    {
                                        UserId = userSession.UserId,
                                        BillId = existExpress.Id,
                                        TableName = DBTableName.DeliveryExpress,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.Batch,
                                        Contents = "艺达预报强制覆盖客户，快递" + item
                                    });
                                    logger.Info("艺达预报强制覆盖客户，快递" + item);
                                }
                                else
                                {
                                    //触发回滚事务
                                    throw new Exception("包裹" + item.Trim().ToUpper() + "添加失败,该包裹已被其他人添加");
                                }
                            }
                        }
                    }
                    // Logged before Commit, so this message alone does not prove the data was
                    // saved.
                    logger.Info("快递批量预报成功！ " + JsonConvert.SerializeObject(batchExpressModel));

                    // From here the database changes are kept. An exception in the push or status
                    // query below is still caught and rethrown, even though the rows are already
                    // committed.
                    trans.Commit();
                    //提交最后，推送到EMS，对于ems
                    if (userSession.LoginCompany == "EMS")
                    {
                        // Each submitted number, blank ones included, is sent with the whole
                        // batch's product list after commit, outside the transaction.
                        foreach (var item in batchExpressModel.ExpressCollection)
                        {
                            GouZoonDALHelper.CreateDeliveryPackage(new ExpressModel()
                            {
                                ExpressNO = UpdateExpressNO(item, userSession),
                                ProductCollection = batchExpressModel.ProductCollection
                            });
                        }
                    }

                    // Status priority: any waybill row in T_SAL_WAYBILL_E reports ordered, then
                    // picked status reports picked. After that, a different customer reports
                    // already forecast by another customer; otherwise it reports forecast success.
                    sql = $@"select t1.FEXPRESSNO as ExpressNO,t1.FID as Id
                                                                ,(case when (select COUNT(e.FID) from T_SAL_WAYBILL_E e where e.FEXPRESSID=t1.FID)>0 then '已下单'
	                                                                when t1.FSTATUS='已拣货'then '已拣货'
	                                                                when t1.FCUSTOMERID<>@CustomerId then '已有客户预报' else '预报成功' end) as Status 
                                                                from T_SAL_DELIVERYEXPRESS  t1
                                                                where FEXPRESSNO in @ExpressNO;";
                    // Dapper expands the list into an IN clause. Rows are matched against the raw
                    // submitted strings, not the trimmed or UpdateExpressNO forms used when
                    // saving.
                    resultList = cn.Query<ExpressModel>(sql, new { CustomerId = Convert.ToInt64(batchExpressModel.CustomerId), ExpressNO = batchExpressModel.ExpressCollection }).ToList();
                }

            }
            catch (Exception e)
            {
                // Logs the exception together with the full submitted batch, then rethrows, so the
                // caller sees the failure and receives no result list.
                logger.Error("快递批量预报失败！错误信息：" + JsonConvert.SerializeObject(e) + ",提交数据： " + JsonConvert.SerializeObject(batchExpressModel));
                throw e;
            }
            return resultList;
        }
    }
}
