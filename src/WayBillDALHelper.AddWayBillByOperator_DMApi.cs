/*
 * Creates one waybill from an API-submitted model and returns its id. It first checks that the
 * marks and express number are present, rejects intercepted express numbers, and resolves the
 * customer, company, warehouse, goods nature, shipping method and default channel through lookups.
 * It then inserts the waybill and its child rows (photos, volume lines, express links and declare
 * lines), recomputes totals and adds fee rows, all on one connection and transaction. After the
 * commit it updates sub-orders, adds a track entry, refreshes statistics and puts the print result
 * into msg. For two login company values it also pushes an in-stock message and creates a push
 * task.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 东马api操作录单
        /// </summary>
        /// <param name="userSession">用户信息</param>
        /// <param name="wayBillModel">实体</param>
        /// <param name="msg">返回信息</param>
        /// <returns></returns>
        public static long AddWayBillByOperator_DMApi(UserSession userSession, WayBillModel wayBillModel, out string msg)
        {
            // msg stays empty unless the insert succeeds and the print step at the end of the
            // transaction block runs.
            msg = "";
            // Starts at -1. After the insert it holds the pre-allocated waybill id converted to
            // int, and that value is what the method returns. Convert.ToInt32 throws
            // OverflowException for ids above int.MaxValue.
            int iResult = -1;
            // Only used inside the using block. If an exception leaves that block before Commit,
            // disposing the SqlConnection discards the uncommitted work.
            IDbTransaction trans = null;//事务
            try
            {
                // The marks are required because they drive the customer lookups. The express
                // number is required because it becomes the waybill number and is checked for
                // interception and duplicates.
                if (string.IsNullOrEmpty(wayBillModel.Marks))
                    throw new Exception("唛头Marks必传");

                if (string.IsNullOrEmpty(wayBillModel.DELIVERYEXPRESSNO))
                    throw new Exception("快递单号DELIVERYEXPRESSNO必传");
                // Looks the customer up by the marks as received (not yet trimmed). If the dynamic
                // result carries a non-empty Marks value, that value replaces the model's marks,
                // so every later lookup uses it.
                dynamic checkMarksIsChina = CustomerDALHelper.QueryCustomerCountry(new CustomerModel() { Number = wayBillModel.Marks }, userSession);
                if (checkMarksIsChina != null && checkMarksIsChina.Marks != null && checkMarksIsChina.Marks.ToString() != "")
                    wayBillModel.Marks = checkMarksIsChina.Marks;
                long waybillid = 0;
                decimal actualPayment = 0;
                // Single quotes are doubled so the express number stays inside the SQL string
                // literal.
                var strWaybill = string.Format(@"SELECT FWaybillNumber as WaybillNumber,FREASON as Reason
                 FROM T_SAL_WAYBILL_Intercept
                 WHERE  FWaybillNumber = '{0}'", wayBillModel.DELIVERYEXPRESSNO.Replace("'", "''"));
                var dtWaybill = SqlHelper.Query(strWaybill).Tables[0];
                if (dtWaybill.Rows.Count > 0)
                {

                    var WaybillNumber = dtWaybill.Rows[0]["WaybillNumber"].ToString();
                    var InterceptReason = dtWaybill.Rows[0]["Reason"].ToString();
                    // Only the first matching row is read. Its waybill number must be non-empty
                    // for the rejection to fire, and its reason goes into the exception message.
                    if (!string.IsNullOrEmpty(WaybillNumber))
                    {
                        throw new Exception("此运单已被拦截，拦截原因:" + InterceptReason);
                    }
                }
                // Normalization happens after the intercept check and before the customer lookups.
                // For example, " ab12 " becomes "AB12". The 'Z' prefix tests further down depend
                // on this uppercase form.
                wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();
                //检查传统运单集运编号
                if (wayBillModel.OrderType == "传统运单")
                {
                    // For the traditional-waybill order type, a result of 1 from
                    // CheckCustomerByMarks blocks creation, as the exception message states.
                    long converCustNumber = CheckCustomerByMarks(wayBillModel.Marks);
                    if (converCustNumber == 1)
                        throw new Exception("集运客户不可创建传统运单");
                }


                //根据唛头获取客户：先按唛头查，查不到再按客户编号查
                if (wayBillModel.SalerId == null || wayBillModel.SalerId < 1 || wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1)
                {
                    ShippingMarksModel marksModel = new ShippingMarksModel();
                    marksModel.Number = wayBillModel.Marks;
                    var marks = QueryCustomerSales(marksModel);
                    if (marks != null && marks.Count > 0)
                    {
                        wayBillModel.CustomerId = marks[0].CustomerId;
                        wayBillModel.SalerId = marks[0].SaleerId;
                    }
                    else
                    {
                        // Number is cleared so the second query filters only by CustomerNumber.
                        marksModel.Number = null;
                        marksModel.CustomerNumber = wayBillModel.Marks;
                        marks = QueryShippingMarks(marksModel, null, false, true);
                        if (marks != null && marks.Count > 0)
                        {
                            wayBillModel.CustomerId = marks[0].CustomerId;
                            wayBillModel.SalerId = marks[0].SaleerId;
                        }
                    }
                }
                if (wayBillModel.CustomerId == null || wayBillModel.CustomerId == 0)
                {
                    throw new Exception("不存在该唛头客户");
                }
                CustomerModel customer = new CustomerModel();
                customer.Id = wayBillModel.CustomerId;
                // The stored customer record wins over the caller. CompanyId, SalerId and PortId
                // are overwritten from it, even when the caller supplied a SalerId.
                var userCustomer = CustomerDALHelper.QueryCustomer(customer).FirstOrDefault();
                if (userCustomer != null)
                {

                    wayBillModel.CompanyId = userCustomer.Company.ToLong();
                    wayBillModel.SalerId = userCustomer.SaleerId;
                    wayBillModel.PortId = userCustomer.Country;
                    // Takes the first warehouse of the company that matches ForbidStatus "2". If
                    // none matches, STOCKID keeps whatever the caller sent.
                    WarehouseModel warehouseModel = new WarehouseModel
                    {
                        CompanyId = wayBillModel.CompanyId,
                        ForbidStatus = "2"
                    };
                    var warehouse = WarehouseDALHelper.QueryWarehouse(warehouseModel, userSession).FirstOrDefault();
                    if (warehouse != null)
                    {
                        wayBillModel.STOCKID = warehouse.Id;
                    }
                }
                else
                {
                    throw new Exception("查询客户失败！");
                }
                SupportInfoModel supportInfo = new SupportInfoModel();
                var list = new List<SupportInfoModel>();
                // The same filter object is reused for the second lookup further down; only the
                // type number changes between the two queries.
                supportInfo.ForbidStatus = "0";
                supportInfo.SupporInfoTypeNumber = "HWXZ";
                // 获取货物性质
                list = CommonDALHelper.QuerySupportInfo(supportInfo);

                if (list.Count > 0)
                {
                    // Picks the first entry whose name contains either general-goods wording. If
                    // none matches, GoodsNatureId is left as supplied.
                    var supportInfoModel = list.FirstOrDefault(s => s.Name.Contains("普货") || s.Name.Contains("普通货"));
                    if (supportInfoModel != null)
                    {
                        wayBillModel.GoodsNatureId = supportInfoModel.Id;
                    }

                }
                supportInfo.SupporInfoTypeNumber = "YSFS";

                list = CommonDALHelper.QuerySupportInfo(supportInfo);

                if (list.Count > 0)
                {
                    // The sea small-parcel entry is the default. Marks starting with uppercase 'Z'
                    // switch to the first air entry. If the chosen entry is null, ShippingMethodId
                    // keeps its incoming value.
                    var supportInfoModel = list.FirstOrDefault(s => s.Name.Contains("海运小包"));
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Marks) && wayBillModel.Marks[0] == 'Z')
                    {
                        supportInfoModel = list.FirstOrDefault(s => s.Name.Contains("空运"));
                    }
                    if (supportInfoModel != null)
                    {
                        wayBillModel.ShippingMethodId = supportInfoModel.Id;
                    }
                }


                //2020.2.15东马说统一使用空运
                if (!string.IsNullOrWhiteSpace(wayBillModel.Marks) && wayBillModel.Marks.Trim().StartsWith("Z", StringComparison.OrdinalIgnoreCase))
                {
                    // This repeats the air choice with a case-insensitive test on the YSFS list
                    // loaded above. Because the marks were uppercased earlier, it matches the same
                    // marks as the previous check.
                    var supportInfoModel = list.FirstOrDefault(s => s.Name.Contains("空运"));
                    wayBillModel.ShippingMethodId = supportInfoModel.Id;
                }

                // Only for these two login company values, a caller-supplied Number must not
                // already belong to an existing waybill.
                if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                {
                    //自编运单号不为空的情况下
                    if (!string.IsNullOrEmpty(wayBillModel.Number))
                    {
                        var waybillModel = QueryWayBillDetailByNumber(wayBillModel.Number);
                        if (waybillModel != null)
                        {
                            throw new Exception("入仓单号已存在");
                        }
                    }
                }

                // Covers both a missing and a non-positive method, whether it came from the caller
                // or was not found in the lookup.
                if (wayBillModel.ShippingMethodId == null || wayBillModel.ShippingMethodId <= 0)
                {
                    throw new Exception("请选择运输方式");
                }
                if (wayBillModel.ShippingMethodId != null && wayBillModel.ShippingMethodId > 0)
                {
                    // Takes the first channel of the chosen method whose remark is the default
                    // marker. If none exists, ShippingChannelId is left unchanged.
                    var shippingChannel = CommonDALHelper.QueryShippingChannel(new V_ShippingChannelModel() { ShippingMethodId = wayBillModel.ShippingMethodId, Remark = "默认" }).FirstOrDefault();
                    if (shippingChannel != null)
                    {
                        wayBillModel.ShippingChannelId = shippingChannel.Id;
                    }
                }
                // This status is saved with the insert. It is also what the track step after the
                // commit compares against WayBillStatus.Forecast, unless CheckedWaybill changes
                // it.
                wayBillModel.Status = "待出货";
                // DateTime.ToString() uses the current culture, so the stored text format follows
                // the server's culture settings.
                wayBillModel.StorageDate = DateTime.Now.ToString();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // Every insert and update below, up to Commit, must pass this transaction so
                    // that they succeed or fail together.
                    trans = conn.BeginTransaction();//开启事务
                    string sql = string.Empty;

                    //不能重复
                    if (!string.IsNullOrWhiteSpace(wayBillModel.DELIVERYEXPRESSNO))
                    {
                        sql = string.Format(@"select FID from T_SAL_WAYBILL where FDELIVERYEXPRESSNO=@CustNumer");

                        // The duplicate check runs inside the transaction with a parameterized
                        // query. Any existing row with the same express number aborts the whole
                        // call.
                        var tempid = conn.QueryFirstOrDefault<long?>(sql, new { CustNumer = wayBillModel.DELIVERYEXPRESSNO }, trans);
                        if (tempid.HasValue && tempid > 0)
                        {
                            throw new Exception(string.Format("快递单号{0}不可重复插入.", wayBillModel.CustNumer));
                        }
                    }
                    //验证海外仓库信息有效性
                    wayBillModel = CheckedWaybill(wayBillModel, userSession);

                    var ForkliftFee = new long?();
                    ForkliftFee = 0;
                    // Builds the column list and the parameter list for the insert from the
                    // model's properties. A null result means there is nothing to insert.
                    var search = CommonFunctionHelper.GetSearchFormate<WayBillModel>(wayBillModel);
                    if (search == null)
                        throw new Exception("插入内容不能为空！");
                    waybillid = getWaybillId();
                    // The id is allocated up front and spliced in as the first column.
                    // string.Replace affects every "(", so "(FA,FB)" becomes "(FID,FA,FB)", and
                    // with id 123 "(@FA,@FB)" becomes "(123,@FA,@FB)".
                    search.InsertField = search.InsertField.Replace("(", "(FID,");
                    search.InsertValue = search.InsertValue.Replace("(", "(" + waybillid + ",");
                    sql = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", search.InsertField, search.InsertValue);
                    iResult = conn.Execute(sql, wayBillModel, trans);
                    // From here on, the waybill's id is the pre-allocated waybillid and not any
                    // value returned by the insert statement.
                    iResult = Convert.ToInt32(waybillid);

                    //保存日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = iResult,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = string.Format("东马api操作录单新增运单{0}", wayBillModel.Id),
                        JsonData = "",
                    }, conn, trans);
                    logger.Info("东马api操作录单新增运单参数" + JsonConvert.SerializeObject(wayBillModel));
                    // All child rows, totals and fees depend on a positive id.
                    if (iResult > 0)
                    {

                        #region 计算体积



                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            foreach (var item in wayBillModel.VolumeCollection)
                            {
                                // Each dimension is divided by 10 and rounded away from zero to a
                                // whole number, for example 125 becomes 13. The converted values
                                // are written back onto the item, so the volume-line insert below
                                // stores them.
                                item.Length = Math.Round(item.Length.ToDecimal() / 10, MidpointRounding.AwayFromZero);
                                item.Width = Math.Round(item.Width.ToDecimal() / 10, MidpointRounding.AwayFromZero);
                                item.Height = Math.Round(item.Height.ToDecimal() / 10, MidpointRounding.AwayFromZero);
                                var area = item.Length * item.Width;
                                var volume = area * item.Height;
                                var volumeCm3 = volume.ToDecimal();
                                //计算得出的体积向上取整保留三位小数
                                var volumeM3 = volumeCm3 / 1000000;
                                decimal TotalVolume = (volumeM3 * item.QTY).ToDecimal();
                                // Volume is rounded up to three decimals. For example, 13×20×30 =
                                // 7800 gives 0.0078; with QTY 3 that is 0.0234, which rounds up to
                                // 0.024.
                                item.Volume = Math.Ceiling(TotalVolume * 1000) / 1000;

                            }
                            logger.Info("东马api操作录单新增运单参数体积结果" + JsonConvert.SerializeObject(wayBillModel.VolumeCollection));
                        }
                        #endregion

                        //保存运单图片
                        var WaybillPhoto = wayBillModel.PhotoCollection;
                        if (iResult > 0)
                        {
                            //保存图片
                            if (WaybillPhoto != null && WaybillPhoto.Count > 0)
                            {
                                string strSql = "";
                                for (int i = 0; i < WaybillPhoto.Count; i++)
                                {
                                    var item = WaybillPhoto[i];
                                    if (!string.IsNullOrEmpty(item.ImageUri))
                                    {
                                        // Appends one insert per photo that has a URI into a
                                        // single batch. Quotes in the URI are doubled, and photos
                                        // with an empty URI are skipped.
                                        strSql += $"insert  T_SAL_WAYBILL_I select {iResult},'','{item.ImageUri.Replace("'", "''")}','{userSession.UserId}',getdate(),getdate();";
                                    }
                                }
                                if (!string.IsNullOrEmpty(strSql))
                                    conn.Execute(strSql, null, trans);
                            }
                        }
                        InsertWayBillStatistics(iResult);

                        #region 体积
                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // GoodsName is cut to 200 characters. A null PCS becomes 1. UnitWeight
                            // falls back to Weight and then to 0, and a null Weight is stored as
                            // 0.
                            var volumeCollection = wayBillModel.VolumeCollection.Select(item => new WayBillVolumeModel
                            {
                                ExpressNumber = item.ExpressNumber,
                                WayBillId = iResult,
                                Length = item.Length,
                                Width = item.Width,
                                Height = item.Height,
                                Volume = item.Volume,
                                Weight = item.Weight ?? 0,
                                QTY = item.QTY,
                                IsFullVolume = item.IsFullVolume,
                                GoodsName = string.IsNullOrWhiteSpace(item.GoodsName) || item.GoodsName.Length <= 200 ? item.GoodsName : item.GoodsName.Substring(0, 200),
                                GoodsEnName = item.GoodsEnName,
                                PCS = item.PCS == null ? 1 : item.PCS,
                                Picture = item.Picture,
                                Remarks = item.Remarks,
                                UnitWeight = item.UnitWeight ?? item.Weight ?? 0
                            }).ToList();
                            sql = "insert T_SAL_WAYBILL_V(FExpressNumber,FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FGOODSNAME,FGoodsEnName,FPCS,FPicture,FRemarks,FUnitWeight)\r\n                                                            values(@ExpressNumber,@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@GoodsName,@GoodsEnName,@PCS,@Picture,@Remarks,@UnitWeight)";
                            // Dapper runs the insert once for each element of the list, using the
                            // same transaction.
                            conn.Execute(sql, volumeCollection, trans);
                        }
                        #endregion

                        #region 快递下单
                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            //去重
                            wayBillModel.ExpressCollection = wayBillModel.ExpressCollection.Where((x, i) => wayBillModel.ExpressCollection.FindIndex(z => z.ExpressId == x.ExpressId) == i).ToList();

                            var expressCollection = wayBillModel.ExpressCollection.Select(item => new WayBillExpressModel
                            {
                                WayBillId = iResult,
                                ExpressId = item.ExpressId
                            }).ToList();

                            //运单关联快递单号保存
                            var expressIds = wayBillModel.ExpressCollection.Select(a => a.ExpressId).ToList();
                            sql = string.Format(@"select FEXPRESSNO as ExpressNo  from T_SAL_DELIVERYEXPRESS where FID in @ExpressId and isnull(FISORDER,'') <>'';");
                            // Dapper expands the list into an IN clause. Any linked express whose
                            // FISORDER is already non-empty aborts the call, and the first such
                            // number found is reported.
                            var expressNo = conn.QueryFirstOrDefault<string>(sql, new { ExpressId = expressIds }, trans);
                            if (!string.IsNullOrEmpty(expressNo))
                            {
                                throw new Exception(string.Format("单号{0}已申请打包，不能重复申请打包！", expressNo));
                            }


                            sql = "insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)\r\n                                                            values(@WayBillId,@ExpressId)";
                            conn.Execute(sql, expressCollection, trans);

                            //保持下单状态为待出货
                            sql = "update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;";
                            // Marks every linked express as applied for shipment, inside the
                            // transaction.
                            conn.Execute(sql, new { Status = ExpressStatus.ApplyforShipment, Ids = expressIds }, trans);

                            //按快递商品写入报关品名
                            sql = @"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY) 
                                            select b.FWAYBILLID,a.FPRODUCTNAME,a.FQTY,a.FUNITPRICE,(a.FUNITPRICE*a.FQTY)as FAmount,c.FId as  FCURRENCYID,1 as FEXCHANGERATE,
                                            'others' as FDeclareEnName ,1 as FOutQTY
                                            from T_BD_CURRENCY c, T_SAL_DELIVERYEXPRESS_P a 
                                            left join T_SAL_WAYBILL_E b on b.FEXPRESSID=A.FEXPRESSID
                                                WHERE b.FWAYBILLID=@Id and c.FNAME='人民币'
                                                            ";
                            conn.Execute(sql, new { Id = iResult }, trans);


                            foreach (var item in expressCollection)
                            {

                                // Writes one order-placed log per linked express, keyed by the
                                // express id. Unlike the other writes, it is passed the connection
                                // with a null transaction.
                                List<OperationLogModel> logDatas = new List<OperationLogModel>();
                                logDatas.Add(new OperationLogModel()
                                {
                                    UserId = wayBillModel.CreaterId,
                                    BillId = item.ExpressId,
                                    TableName = DBTableName.DeliveryExpress,
                                    OperateDate = DateTime.Now.ToString(),
                                    OperateType = OperationLogType.OrderPlaced,
                                    Contents = string.Format("快递下单到运单{0}", item.WayBillId),
                                    JsonData = JsonConvert.SerializeObject(wayBillModel),
                                    Remarks = ""
                                });
                                CommonDALHelper.WriteOperateLog_E(logDatas, conn, null);
                                logger.Info(JsonConvert.SerializeObject(logDatas));
                            }
                        }
                        #endregion
                        #region 报关品名
                        // Caller-supplied declare lines are added alongside any lines already
                        // derived from the express products above.
                        if (wayBillModel.DeclareCollection != null && wayBillModel.DeclareCollection.Count > 0)
                        {
                            var declareCollection = wayBillModel.DeclareCollection.Select(item => new WayBillDeclareModel
                            {
                                WayBillId = iResult,
                                DeclareName = item.DeclareName,
                                QTY = item.QTY,
                                Price = item.Price,
                                Amount = item.Amount,
                                CurrencyId = item.CurrencyId,
                                ExchangeRate = item.ExchangeRate,
                                DeclareEnName = item.DeclareEnName,
                                OutQTY = item.OutQTY
                            }).ToList();
                            sql = "insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY)\r\n                                                            values(@WayBillId,@DeclareName,@QTY,@Price,@Amount,@CurrencyId,@ExchangeRate,@DeclareEnName,@OutQTY)";

                            conn.Execute(sql, declareCollection, trans);
                        }
                        #endregion
                        //更新运单号
                        string dir = @"Update T_SAL_WAYBILL set FNUMBER=@Number  where FID=@Id ;";
                        // The waybill number is set to the express number, replacing any Number
                        // written by the insert.
                        conn.Execute(dir, new { Number = wayBillModel.DELIVERYEXPRESSNO, Id = iResult }, trans);
                        // Skipped for the three listed login company values. For all others,
                        // quantity, weight, volume and customer volume are summed from the volume
                        // lines, with 0 when there are none, and the channel supplier is copied
                        // from the channel entry when it is non-zero.
                        if (userSession.LoginCompany != "lanrerio"
                            && userSession.LoginCompany != "obmedor" && userSession.LoginCompany != "branetix")
                        {
                            //修正一下数量，防止库位数量不平，添加计算渠道供应商
                            sql = @"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id;
                                                        update a  set a.FCHANNELSUPPLIERID = b.FCHANNELSUPPLIERID
                                                        from T_SAL_WAYBILL a left
                                                        join T_BD_SHIPPINGCHANNELENTRY b on
                                                        a.FSHIPPINGCHANNELID = b.FID  where a.FID = @Id and isnull(b.FCHANNELSUPPLIERID,0)<> 0";
                            conn.Execute(sql, new { Id = iResult }, trans);
                        }

                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // 运输方式为DB时，客户体积= 录入体积*(1+体积加成系数%)
                            sql = @"update t1 set t1.FCUSTOMERVOLUME=t1.FVOLUME*(1+isnull(t2.FAdditionCoefficient,0)*0.01) 
                            from T_SAL_WAYBILL as t1 
                            left join T_BD_CUSTOMER as t2 on t1.FCUSTOMERID=t2.FID
                            where isnull(t2.FADDITIONCOEFFICIENT,0)>0 and t1.FSHIPPINGMETHODID in
                            (select FID from T_BD_SUPPORTINFO where FNUMBER='DB') and t1.FID=@Id";
                            conn.Execute(sql, new { Id = iResult }, trans);
                        }



                        // Sets the same status again for the linked expresses, but only when no
                        // CombineNO is present.
                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0 && string.IsNullOrEmpty(wayBillModel.CombineNO))//保持下单状态为待出货
                        {
                            sql = "update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;";
                            conn.Execute(sql, new { Status = ExpressStatus.ApplyforShipment, Ids = wayBillModel.ExpressCollection.Select(i => i.ExpressId).ToList() }, trans);
                        }

                        // AddWaybillFee needs the id on the model.
                        wayBillModel.Id = iResult;
                        // actualPayment and ForkliftFee are still 0 here, so neither branch changes
                        // the model.
                        if (actualPayment > 0)
                        {
                            wayBillModel.ActualPayment = actualPayment;
                        }

                        if (ForkliftFee > 0)
                        {
                            wayBillModel.ForkliftFee = ForkliftFee;
                        }

                        // Fees are written in the same transaction. A false result aborts
                        // everything inserted so far.
                        var isSuccess = AddWaybillFee(wayBillModel, trans, conn);
                        if (!isSuccess)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }
                        // Steps after this point are not covered by the transaction, so a failure
                        // in them leaves the committed waybill in place.
                        trans.Commit();//提交事务
                        UpdateSubOrder(iResult, userSession);


                        //各家公司新增运单后，在导入物流轨迹页面，生成预报物流状态的轨迹或者仓库预报已入仓的轨迹。
                        var supportInfo1 = new SupportInfoModel();
                        // Chooses the track code from the status at this point: EIBF for the
                        // forecast status, YDRK otherwise.
                        if (!string.IsNullOrWhiteSpace(wayBillModel.Status) && wayBillModel.Status == WayBillStatus.Forecast)
                        {
                            supportInfo1 = CommonCache.GetSupportInfoBySupportInfoNumber("EIBF");
                        }
                        else
                        {
                            supportInfo1 = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                        }
                        TrackDALHelper.AddWayBillTrack(new SupportTrackModel()
                        {
                            WayBillId = iResult,
                            TrackId = supportInfo1.Id,
                            Token = wayBillModel.Token
                        }, userSession);
                        UpdateWayBillStatistics(Convert.ToInt64(wayBillModel.Id));
                        // The print lookup uses the express number, which is now the waybill's
                        // FNUMBER.
                        msg = AddWayBillByOperator_DMApi_Print(userSession, new WayBillModel() { Number = wayBillModel.DELIVERYEXPRESSNO });
                    }
                }
                // Runs after the using block whether or not the insert branch ran. Volume and
                // Weight are null when there are no volume lines.
                if (userSession.LoginCompany == "东马" || userSession.LoginCompany == "菲律宾测试")
                {
                    var expressModel = new ExpressModel()
                    {
                        CustomerId = wayBillModel.CustomerId,
                        Status = ExpressStatus.Instock,
                        ExpressNO = wayBillModel.DELIVERYEXPRESSNO,
                        Token = wayBillModel.Token,
                        Volume = wayBillModel.VolumeCollection?.Sum(x => x.Volume),
                        Weight = wayBillModel.VolumeCollection?.Sum(x => x.Weight),
                        Remarks = wayBillModel.Remarks
                    };
                    var customerModel = new CustomerModel();
                    // An empty CustomerModel is passed together with the express model.
                    ExpressDALHelper.InStockPushMessage(expressModel, customerModel, userSession);
                    var interTemplate = WxPushRpaTemplate.PackImportTemplatePush(expressModel);
                    // The task key is the express model's Id when it is set, otherwise the express
                    // number.
                    WxPushRpaHelper.CreateTask(interTemplate, (expressModel.Id != null ? expressModel.Id.ToString() : expressModel.ExpressNO), "PackImport",
                        expressModel.CustomerId, "WX_SEND", true, null);
                }

            }
            catch (Exception ex)
            {
                // Any failure is rethrown to the caller. The msg value set at the start is not
                // reached by the caller in that case.
                throw ex;
            }



            // This is the waybill id from the insert branch, or -1 if an exception did not occur
            // before iResult was assigned and the value stayed unchanged.
            return iResult;
        }


    }
}
