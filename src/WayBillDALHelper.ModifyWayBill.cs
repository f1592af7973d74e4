/*
 * Applies an edited waybill to the database and rejects the edit if it breaks any business rule.
 * Checks that need no database run first: postcode ranges, duplicate marks and status changes tied
 * to the shipping method. Then an optimistic-concurrency check on the modify date and an optional
 * save of the shipping-mark address run on a connection with no transaction. A single transaction
 * then checks the tracking number, updates the waybill row and syncs its declaration, express and
 * customs-clearance child rows. It also recomputes totals, commits, and only after the commit runs
 * sub-order, goods-name and statistics refreshes.
 */
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单处理公共类
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 修改运单
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static bool ModifyWayBill(WayBillModel wayBillModel, UserSession oUserSession = null)
        {
            // Stays false unless the main UPDATE touches a row. The stale-modify-date branch
            // returns false early.
            bool result = false;
            // Assigned only once the connection is open, so every check before that point runs
            // outside any transaction.
            SqlTransaction transaction = null;
            #region 20221014
            //add by 20221014 运单的修改时间转态和保存的客户地址功能
            bool isSaveAddress = false;
            // Keeps the modify date the caller read before the edit as a concurrency token. It is
            // compared with the stored value further down, after the field is overwritten with the
            // current time.
            string curTime = wayBillModel.ModifyDate;
            wayBillModel.ModifyDate = DateTime.Now.ToString();
            // CreateDate is cleared, so the StorageDate comparison near the end sees null and
            // passes whenever StorageDate has text.
            wayBillModel.CreateDate = null;
            // Removes carriage returns, line feeds and tabs from anywhere in the marks, then trims
            // the ends; " AB\r\n12 " becomes "AB12".
            wayBillModel.Marks = wayBillModel.Marks?.Replace("\r", "").Replace("\n", "").Replace("\t", "").Trim();
            #endregion

            try
            {
                // Postcode range check for one tenant when a destination port is set. The postcode
                // is converted to a decimal and compared against 87000, depending on the port's
                // Number.
                if (wayBillModel.PortId.HasValue && wayBillModel.PortId > 0 && !string.IsNullOrEmpty(wayBillModel.Postcode)
                    && oUserSession?.LoginCompany == "jalvera")
                {
                    var whereport = new SupportInfoModel()
                    {
                        Id = wayBillModel.PortId,
                    };
                    // Looks the port up by id only; if no row matches, the range check is skipped.
                    var port = CommonDALHelper.QuerySupportInfo(whereport).FirstOrDefault();
                    if (port != null)
                    {
                        if (port.Number == "MY")
                        {
                            // Port "MY" needs a postcode below 87000: "86999" passes and "87000"
                            // throws.
                            if (ToolClass.Transformation.ToDecimal(wayBillModel.Postcode) >= 87000)
                            {
                                throw new Exception(string.Format("目的地为{0},邮编需小于87000", port.Name));
                            }
                        }
                        // Ports "KK" and "KU" need a postcode of 87000 or more, the reverse of the
                        // "MY" rule.
                        if (port.Number == "KK" || port.Number == "KU")
                        {
                            if (ToolClass.Transformation.ToDecimal(wayBillModel.Postcode) < 87000)
                            {
                                throw new Exception(string.Format("目的地为{0},邮编需大于等于87000", port.Name));
                            }
                        }
                    }
                }
                #region 20221014
                // The save-address flag is consumed here. It becomes a local bool and the model
                // field is cleared, so the later UPDATE does not receive it.
                if (!string.IsNullOrWhiteSpace(wayBillModel.IsSaveAddress) && wayBillModel.IsSaveAddress == "1")
                {
                    wayBillModel.IsSaveAddress = null;
                    isSaveAddress = true;
                }
                if (!string.IsNullOrWhiteSpace(wayBillModel.Marks))
                {
                    // Marks are stored trimmed and upper-case, so " ab12" is saved and compared as
                    // "AB12".
                    wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();

                    #region 20240318 前海唛头只能出现在有效期内的唛头上，否则不允许唛头重复
                    // For one tenant a mark may not be shared with another open waybill. The
                    // search covers incomplete traditional waybills that are not yet shipped and
                    // excludes this waybill's own id.
                    if (oUserSession?.LoginCompany == "lanrerio" && !string.IsNullOrWhiteSpace(wayBillModel.Marks))
                    {
                        wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();
                        // QueryWayBill runs the search with the user session. FindAll then drops
                        // shipped waybills and the waybill being edited, so re-saving the same
                        // record does not conflict with itself.
                        List<V_WayBillModel> waybills = QueryWayBill(oUserSession, new V_WayBillModel() { Marks = wayBillModel.Marks, IsComplete = "0", FormNO = "sy", OrderType = "传统运单" })
                        .FindAll(x => x.Status != WayBillStatus.Shipped && x.Id != wayBillModel.Id);
                        if (waybills.Count > 0)
                        {
                            throw new Exception("有相同唛头的传统运单未截单,不可修改.");
                        }
                    }
                    #endregion
                }
                #endregion

                // The incoming status is kept for the shipping-method rules below. Status and
                // PaymentStatus are then cleared, so they are set again only where a branch below
                // assigns Status.
                string StatusTemp = wayBillModel.Status;
                //修改运单不要修改报关申报状态
                wayBillModel.Status = null;
                //修改运单不要修改付款状态
                wayBillModel.PaymentStatus = null;
                // Status changes apply only when a shipping method id above zero is supplied; the
                // method is resolved to its number code first.
                if (wayBillModel.ShippingMethodId.HasValue && wayBillModel.ShippingMethodId > 0)
                {
                    string ShippingMethodNumber = CommonDALHelper.GetShipMethodById(wayBillModel.ShippingMethodId);//运输方式编号
                    // Switching to DB, KY or LY moves a waybill in "待转大包" or "已转大包" to "待出货". A
                    // waybill in "已预报" is rejected unless the tenant code is contained in
                    // "ralvevan".
                    if (ShippingMethodNumber == "DB" || ShippingMethodNumber == "KY" || ShippingMethodNumber == "LY")//如果改成海运大包//20211116 添加空运大包逻辑
                    {
                        // Status is set only from the original value held in StatusTemp, because
                        // the model's Status was cleared above.
                        if (StatusTemp == "待转大包" || StatusTemp == "已转大包")//如果状态是待转大包//如果状态是已转大包
                        {
                            wayBillModel.Status = "待出货";//状态变为待出货
                        }
                        else if (StatusTemp == "已预报" && (oUserSession == null || !"ralvevan".Contains(oUserSession.LoginCompany)))
                        {
                            throw new Exception("已预报状态的数据不能改【运输方式】！");
                        }
                    }
                    else if (ShippingMethodNumber == "XB" || ShippingMethodNumber == "LYXB")//如果改成信包
                    {
                        // Switching to an XB or LYXB method moves a waiting-for-shipment waybill
                        // to the pending big-pack status. For three tenants it uses WaitSip
                        // instead, because the inner assignment overwrites the first one.
                        if (StatusTemp == "待出货")//如果状态是待出货
                        {
                            wayBillModel.Status = "待转大包";//待转大包
                            if (oUserSession?.LoginCompany == "symelia" || oUserSession?.LoginCompany == "eltalin" || oUserSession?.LoginCompany == "zentano")//截单后状态变为待交货
                            {
                                wayBillModel.Status = WayBillStatus.WaitSip;
                            }
                        }

                    }
                    else if (ShippingMethodNumber == "TXB")//特殊信包
                    {
                        // For TXB the pending big-pack status is set only for one tenant, and only
                        // from the waiting-for-shipment status; every other case leaves Status
                        // cleared.
                        if (StatusTemp == "待出货" )//如果状态是待出货
                        {
                            if (oUserSession?.LoginCompany == "obredex")
                            {
                                wayBillModel.Status = "待转大包"; //待转大包
                            }
                        }


                    }
                    //大包渠道不支持到付功能
                    if (oUserSession != null && !string.IsNullOrWhiteSpace(oUserSession.LoginCompany) && oUserSession.LoginCompany == "dalsalix" &&
                        wayBillModel.PaymentMethod != null && wayBillModel.PaymentMethod == "1")
                    {
                        // For one tenant with PaymentMethod "1", methods DB and LD are rejected;
                        // any other method passes this check.
                        if (ShippingMethodNumber == "DB")
                        {
                            throw new Exception("海运大包的渠道暂时不支持到付，请选择预付！");
                        }
                        else if (ShippingMethodNumber == "LD")
                        {
                            throw new Exception("陆运大包的渠道暂时不支持到付，请选择预付！");
                        }
                    }
                }
                // Dapper opens and closes this connection for each query until it is opened
                // explicitly before the transaction starts.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    #region 20231204 运单已核销或已装柜,不允许修改
                    // The tenant check asks whether the login company occurs as a substring of the
                    // literal, not whether it equals it. Finance posts are refused outright, then
                    // the edit is blocked if any payment or receivable is written off or the
                    // waybill is in a container.
                    if (oUserSession != null && "泛亚,".IndexOf(oUserSession.LoginCompany) > -1)
                    {
                        if (oUserSession.PostName.Contains("财务"))
                        {
                            throw new Exception("财务人员不允许修改订单");
                        }
                        // Selects the constant 1 when a written-off payment or receivable exists,
                        // so QueryFirstOrDefault<int> returns 1 or the default 0.
                        string payOrReceiveSql = @"select top 1 1 
                                                   from T_SAL_WAYBILL wb
                                                   left join T_AR_PAYMENT p on p.FWAYBILLID = wb.FID
                                                   left join T_AR_RECEIVABLE R ON R.FWAYBILLID = wb.FID
                                                   where (p.FWRITEOFFSTATUS = '已核销' or r.FWRITEOFFSTATUS = '已核销' )
                                                   and wb.fid = @Id ";
                        int payOrReceive = SqlMapper.QueryFirstOrDefault<int>(conn, payOrReceiveSql, new { Id = wayBillModel.Id });
                        if (payOrReceive > 0)
                        {
                            throw new Exception("运单已有核销账单，不允许修改");
                        }

                        string containerWSql = @"select top 1 1 
                                                   from T_SAL_WAYBILL wb
                                                   inner join T_SAL_CONTAINER_W cw on cw.FWAYBILLID = wb.FID
                                                   where wb.fid = @Id ";
                        int containerW = SqlMapper.QueryFirstOrDefault<int>(conn, containerWSql, new { Id = wayBillModel.Id });
                        if (containerW > 0)
                        {
                            throw new Exception("运单已装柜，不允许修改");
                        }
                    }
                    #endregion
                    // Reads the stored modify date formatted to whole seconds ('yyyy-MM-dd
                    // HH:mm:ss') and the customer id, for the concurrency check and the address
                    // save.
                    WayBillModel existWayBillModel = SqlMapper.QueryFirstOrDefault<WayBillModel>(conn, $"	select FORMAT(FMODIFYDATE, 'yyyy-MM-dd HH:mm:ss') AS ModifyDate,FCUSTOMERID CustomerId  from T_SAL_WAYBILL  where fid={wayBillModel.Id}");

                    // If the caller sent a modify date that differs from the stored one, another
                    // save happened in between, so false is returned without writing. A null token
                    // skips this check entirely.
                    if (curTime != null && curTime != existWayBillModel.ModifyDate)//查询时间与数据库时间不同
                    {
                        return false;
                    }

                    // Saving the address needs a customer linked to the waybill; one tenant may
                    // save it even without a customer.
                    if (isSaveAddress)//保存客户唛头地址
                    {
                        // A waybill with no customer cannot save its address to a mark, except for
                        // tenant "zentano".
                        if (existWayBillModel.CustomerId == null || existWayBillModel.CustomerId <= 0)
                        {
                            if (oUserSession?.LoginCompany != "zentano")
                            {
                                throw new Exception("请先关联运单的客户，再保存客户唛头地址！");
                            }
                        }
                        // Looks the mark up by its number; an existing row is updated and a
                        // missing one is added. These writes run before the transaction opens, so
                        // a later exception does not undo them.
                        string sql = "SELECT FID FROM T_BD_SHIPPINGMARKS WHERE FNUMBER=@Marks";
                        long? marksId = SqlMapper.QueryFirstOrDefault<long?>(conn, sql, new { Marks = wayBillModel.Marks });
                        // Fills the mark from the edited address fields. Id is 0 when the mark is
                        // new, and the customer id comes from the stored row rather than the
                        // model.
                        ShippingMarksModel shippingMarks = new ShippingMarksModel()
                        {
                            CustomerId = existWayBillModel.CustomerId,
                            Id = (marksId ?? 0),
                            Number = wayBillModel.Marks,
                            ShipToAddr = wayBillModel.Address,
                            ShipToCity = wayBillModel.City,
                            ShipToContact = wayBillModel.Consignees,
                            ShipToCountry = wayBillModel.PortId,
                            ShipToPostCode = wayBillModel.Postcode,
                            ShipToState = wayBillModel.State,
                            ShipToTel = wayBillModel.Tel,
                            Ticket = oUserSession?.LoginCompany,
                            Token = wayBillModel.Token,
                        };
                        if (marksId != null)
                        {
                            ModifyShippingMarks(shippingMarks);
                        }
                        else
                        {
                            AddShippingMarks(shippingMarks);
                        }

                    }

                    // The connection must be open before BeginTransaction, and every later
                    // statement passes this transaction.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    //开启事务
                    transaction = conn.BeginTransaction();

                    string checkSql = string.Empty;
                    //单号校验

                    if (!string.IsNullOrEmpty(wayBillModel.TrackNO))
                    {
                        if (oUserSession?.LoginCompany != "jalveria")
                        {
                            // The tracking number must be unique across other waybills; blank
                            // stored numbers and this waybill's own row are ignored.
                            checkSql = "select count(1) as cnt from T_SAL_WAYBILL where isnull(FTRACKNO,'')<>'' and FTRACKNO=@TrackNO and FID<>@Id";
                            int cnt = SqlMapper.QueryFirstOrDefault<int>(conn, checkSql, new { TrackNO = wayBillModel.TrackNO, Id = wayBillModel.Id }, transaction);
                            if (cnt > 0)
                            {
                                throw new Exception("服务商单号已经被使用，请重新录入！");
                            }
                        }
                    }

                    // When a cost channel is set but no tracking number is given, one tenant takes
                    // the next number from the channel's pool.
                    if (wayBillModel.ChannelSupplierId != null &&
                            wayBillModel.ChannelSupplierId.Value > 0 &&
                            string.IsNullOrEmpty(wayBillModel.TrackNO) && oUserSession != null && !string.IsNullOrWhiteSpace(oUserSession.LoginCompany)
                        && (oUserSession.LoginCompany == "vellazo" || oUserSession.LoginCompany == "vellazo"))
                    {
                        // Ordering by FUSED then FID puts unused numbers first, so if the top row
                        // is already used the pool is empty. For example, rows (A, used 0) and (B,
                        // used 1) yield A.
                        checkSql = $@"select top 1 FEXPRESSNO as ExpressNO,FUSED as Used from T_BD_CHANNELNO where FSHIPPINGCHANNELID=@ChannelSupplierId
                                                           order by FUSED,FID;";
                        var CSP = SqlMapper.QueryFirstOrDefault<dynamic>(conn, checkSql, new { ChannelSupplierId = wayBillModel.ChannelSupplierId }, transaction);
                        if (CSP != null)
                        {
                            if (CSP.Used == 1)
                                throw new Exception("成本渠道单号已经用完，请检查！");
                            // Assigns the pooled number to the waybill and marks that pool entry
                            // used inside the same transaction.
                            wayBillModel.TrackNO = CSP.ExpressNO;
                            conn.Execute("update T_BD_CHANNELNO set FUSED='1',FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FEXPRESSNO=@ExpressNO;", new { ModifierId = wayBillModel.CreaterId, CSP.ExpressNO }, transaction);
                        }
                    }
                    // On the waybill detail page a missing salesperson becomes 0 instead of
                    // staying null.
                    if (wayBillModel.FormNO?.ToUpper()== "WAYBILLDETAIL")//运单详情页修改业务员不置空
                    {
                        wayBillModel.SalerId = wayBillModel.SalerId ?? 0;
                    }
                    // The customer id from the model is cleared before the UPDATE is built; the
                    // address save above used the stored customer id instead.
                    wayBillModel.CustomerId = null;
                    // A port id of zero or below is treated as "no port" and cleared.
                    if (wayBillModel.PortId != null && wayBillModel.PortId <= 0)
                    {
                        wayBillModel.PortId = null;
                    }
                    //20210608 新增邮编和城市匹配校验
                    if (!string.IsNullOrWhiteSpace(wayBillModel.Postcode) && !string.IsNullOrWhiteSpace(oUserSession?.LoginCompany) && oUserSession.LoginCompany == "fenrodor")
                    {
                        // For one tenant the city must equal the Chinese, Thai or English city
                        // name stored for the postcode. If the postcode is unknown the check
                        // passes.
                        string sqlpostcode = $@"select FCityName as  CityName,FCityThName CityThName,FCityEnName CityEnName from T_BD_POSTCODE where FPOSTCODE=@PostCode";
                        PostCodeModel postcodeModel = SqlMapper.QueryFirstOrDefault<PostCodeModel>(conn, sqlpostcode, new { PostCode = wayBillModel.Postcode }, transaction);
                        string City = wayBillModel.City;
                        if (postcodeModel != null && postcodeModel.CityName != City && postcodeModel.CityThName != City && postcodeModel.CityEnName != City)
                        {
                            throw new Exception("传入的邮编和城市不匹配，请检查");
                        }
                    }
                    //20210908 新增台湾运单仅校验邮编
                    else if (!string.IsNullOrWhiteSpace(wayBillModel.Postcode) && !string.IsNullOrWhiteSpace(oUserSession?.LoginCompany) && oUserSession.LoginCompany == "ZALDAREN")
                    {
                        // For another tenant the postcode itself must exist in the postcode table;
                        // the city is not checked.
                        string sqlpostcode = $@"select FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode ";
                        PostCodeModel postcodeModel = SqlMapper.QueryFirstOrDefault<PostCodeModel>(conn, sqlpostcode, new { PostCode = wayBillModel.Postcode }, transaction);
                        if (postcodeModel == null || string.IsNullOrWhiteSpace(postcodeModel.PostCode))
                        {
                            throw new Exception("传入的邮编不匹配，请检查");
                        }
                    }

                    string number = "";
                    // Reads the destination stored before the UPDATE. Its support-info number is
                    // needed later to rewrite the waybill number, and after the UPDATE the old
                    // value would be gone.
                    long? PortId = conn.Query<long?>("select FPortId from T_Sal_Waybill where fid=" + wayBillModel.Id, transaction: transaction).FirstOrDefault();

                    //查询数据库的目的地的值
                    if (PortId != null && PortId != 0)
                    {
                        SupportInfoModel supportInfoModel = new SupportInfoModel() { Id = PortId };
                        var supportInfoModels = CommonDALHelper.QuerySupportInfo(supportInfoModel, oUserSession).FirstOrDefault();
                        if (supportInfoModels != null && supportInfoModels.Number != null)
                        {
                            number = supportInfoModels.Number;//赋值
                        }
                    }

                    // Builds the SET list and key condition from the model; a null result means
                    // nothing to update and is rejected.
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(wayBillModel);
                    if (searchFormateModel == null)
                        throw new Exception("修改内容不能为空！");
                    string sql1 = string.Format(@"Update T_SAL_WAYBILL set {0}
                                                                where  {1};",
                                            searchFormateModel.UpdateField, searchFormateModel.PKField);
                    // The model itself supplies the parameters, so the placeholders produced by
                    // GetSearchFormate must match its property names.
                    int effect = SqlMapper.Execute(conn, sql1, wayBillModel, transaction);
                    result = effect > 0 ? true : false;

                    // For one tenant the tail-mile number is written by a separate statement once
                    // the main update succeeds.
                    if (result && oUserSession != null && oUserSession.LoginCompany == "elnelor" && wayBillModel.TailMileNo != null)
                    {
                        SqlMapper.Execute(conn, "update T_SAL_WAYBILL set FTAILMILENO=@TailMileNo where FID=@Id;", new { TailMileNo = wayBillModel.TailMileNo, Id = wayBillModel.Id }, transaction);
                    }
                    // Everything below runs only if the waybill row was updated. It writes a
                    // modify log entry with the serialized model inside the transaction, then
                    // syncs child rows.
                    if (result)//20210726 调整
                    {
                        // For one tenant a destination change rewrites the waybill number. Every
                        // occurrence of the old port code is replaced with the new one, so
                        // "X-MY-01" with old "MY" and new "KK" becomes "X-KK-01". Nothing happens
                        // if no old destination was stored.
                        if (oUserSession?.LoginCompany == "CYVIMEX")//目的地变更时，将单号中的原目的地编号替换为新目的地编号
                        {
                            if (wayBillModel.PortId != null && wayBillModel.PortId != 0)
                            {
                                SupportInfoModel supportInfoModel = new SupportInfoModel() { Id = wayBillModel.PortId };
                                var supportInfoModels = CommonDALHelper.QuerySupportInfo(supportInfoModel, oUserSession).FirstOrDefault();
                                if (supportInfoModels != null && supportInfoModels.Number != null)
                                {
                                    if (number != "")//原目的地不为空
                                    {
                                        sql1 = @"UPdate  T_SAL_WAYBILL set  FNumber = REPLACE(FNumber, @OldNumber, @NewNumber) where FID=@Id ;";
                                        SqlMapper.Execute(conn, sql1, new { Id = wayBillModel.Id, OldNumber = number, NewNumber = supportInfoModels.Number }, transaction);
                                    }
                                }
                            }
                        }
                        //修改运单存进日志
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = wayBillModel.ModifierId,
                            BillId = wayBillModel.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.Modify,
                            Contents = string.Format("修改运单{0}", wayBillModel.Id),
                            JsonData = JsonConvert.SerializeObject(wayBillModel),

                        }, conn, transaction);

                        // Declaration lines are synced. Stored lines whose id is not sent are
                        // deleted, lines with an id are updated and lines without one are
                        // inserted. For stored 5, 6, 7 and incoming 5, 7 plus one new line: delete
                        // 6, update 5 and 7, insert one.
                        if (wayBillModel.DeclareCollection != null && wayBillModel.DeclareCollection.Count > 0)//20211104 修改逻辑
                        {
                            if (wayBillModel.IsSeparateCustomsClearance == "1")
                            {
                                // With separate customs clearance all lines must share one
                                // currency. A missing currency counts as 0, so lines with currency
                                // 1 and with none give two values and are rejected.
                                List<long> currencyIds = wayBillModel.DeclareCollection.Select(s => s.CurrencyId ?? 0).Distinct().ToList();
                                if (currencyIds.Count > 1)
                                {
                                    throw new Exception("申报信息只能选择一种币别，请检查！");
                                }
                            }
                            // When no incoming line carries an id this list is empty, and Dapper's
                            // expansion of "not in" then removes every stored line for the
                            // waybill.
                            List<long> ids = wayBillModel.DeclareCollection.Where(i => i.Id != null && i.Id > 0).Select(i => i.Id ?? 0).ToList();

                            SqlMapper.Execute(conn, "delete T_SAL_WAYBILL_D where FWAYBILLID=@WayBillId and FID not in @Ids;", new
                            {
                                WayBillId = wayBillModel.Id,
                                Ids = ids,
                            }, transaction);

                            foreach (WayBillDeclareModel item in wayBillModel.DeclareCollection)
                            {
                                item.WayBillId = wayBillModel.Id;
                                if (item.Id != null && item.Id > 0)
                                {
                                    SqlMapper.Execute(conn, @"update T_SAL_WAYBILL_D set FDECLARENAME= @DeclareName,FQTY=@QTY,FPRICE=@Price,FDECLAREENNAME=@DeclareEnName
                                                                    ,FAMOUNT=@Amount,FCURRENCYID=@CurrencyId,FEXCHANGERATE=@ExchangeRate,FOUTQTY=@OutQTY
                                                                    where FWAYBILLID=@WayBillId and FID= @Id;", item, transaction);
                                }
                                else
                                {
                                    SqlMapper.Execute(conn, @"insert into T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY)  
                                                    values(@WayBillId,@DeclareName,@QTY,@Price,@Amount,@CurrencyId,@ExchangeRate,@DeclareEnName,@OutQTY);", item, transaction);

                                }
                            }

                        }
                        else if (wayBillModel.FormNO != null && wayBillModel.FormNO.ToUpper() == "WAYBILLDETAIL")//运单详情修改内容明细
                        {
                            // On the detail page an empty declaration list means all declaration
                            // lines were removed, so they are deleted.
                            SqlMapper.Execute(conn, @"delete T_SAL_WAYBILL_D where FWAYBILLID=@WayBillId  ;", new
                            {
                                WayBillId = wayBillModel.Id,
                            }, transaction);
                        }

                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            // Only express ids not already linked are added. Except also removes
                            // duplicates, so incoming [3, 3, 4] with stored [4] adds just 3.
                            List<long?> expressIds = wayBillModel.ExpressCollection.Select(a => a.ExpressId).ToList();

                            string querySql = $"select FExpressId as ExpressId  from T_SAL_WAYBILL_E where FWAYBILLID=@WayBillId ; ";
                            List<long?> ExpressIdList = SqlMapper.Query<long?>(conn, querySql, new { WayBillId = wayBillModel.Id }, transaction).ToList();
                            List<long?> expressIds2 = expressIds.Except(ExpressIdList).ToList();

                            if (expressIds2.Count > 0)
                            {
                                List<WayBillExpressModel> wayBillExpressModels = expressIds2.Select(item => new WayBillExpressModel()
                                {
                                    WayBillId = wayBillModel.Id,
                                    ExpressId = item
                                }).ToList();
                                SqlMapper.Execute(conn, @"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                            values(@WayBillId,@ExpressId)", wayBillExpressModels, transaction);

                                // Newly linked express records are marked as applied for shipment,
                                // and one order-placed log entry is written for each.
                                SqlMapper.Execute(conn, $"update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;", new { Status = ExpressStatus.ApplyforShipment, Ids = expressIds2 }, transaction);
                                foreach (WayBillExpressModel MODEL in wayBillExpressModels)
                                {
                                    //快递下单开始
                                    List<OperationLogModel> logList = new List<OperationLogModel>();
                                    string expressNumber = "";
                                    if (string.IsNullOrWhiteSpace(MODEL.ExpressNO))
                                    {
                                        expressNumber = MODEL.ExpressNO;
                                    }

                                    logList.Add(new OperationLogModel()//记录快递表
                                    {
                                        UserId = wayBillModel.ModifierId,
                                        BillId = MODEL.ExpressId,
                                        TableName = DBTableName.DeliveryExpress,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.OrderPlaced,
                                        Contents = $"快递{expressNumber}下单到运单{MODEL.WayBillId}",
                                        JsonData = JsonConvert.SerializeObject(wayBillModel),
                                        Remarks = ""
                                    });
                                    CommonDALHelper.WriteOperateLog_E(logList, conn);

                                    logger.Info(JsonConvert.SerializeObject(logList));
                                    //快递下单结束
                                }
                                }

                        }

                        else if (wayBillModel.FormNO != null && wayBillModel.FormNO.ToUpper() == "WAYBILLDETAIL")// 运单详情修改
                        {
                            // On the detail page with no express list, all linked express records
                            // get their order flag cleared, a cancel log is written for each, and
                            // the links are deleted.
                            SqlMapper.Execute(conn, @"update T_SAL_DELIVERYEXPRESS set FISORDER=''  where FID in (select FEXPRESSID from T_SAL_WAYBILL_E where FWAYBILLID=@WayBillId);
                                                            ", new { WayBillId = wayBillModel.Id }, transaction);
                            string querySql = $"select FExpressId as ExpressId  from T_SAL_WAYBILL_E where FWAYBILLID=@WayBillId ; ";
                            List<long?> expressIds = SqlMapper.Query<long?>(conn, querySql, new { WayBillId = wayBillModel.Id }, transaction).ToList();
                            if (expressIds != null && expressIds.Count > 0)
                            {
                                foreach (var item in expressIds)
                                {
                                    //快递下单明细开始
                                    List<OperationLogModel> logList = new List<OperationLogModel>();
                                    logList.Add(new OperationLogModel()//记录快递表
                                    {
                                        UserId = wayBillModel.ModifierId,
                                        BillId = item,
                                        TableName = DBTableName.DeliveryExpress,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.CanelOrderPlaced,
                                        Contents = $"快递取消关联运单{wayBillModel.Id}",
                                        JsonData = JsonConvert.SerializeObject(wayBillModel),
                                        Remarks = ""
                                    });
                                    CommonDALHelper.WriteOperateLog_E(logList, conn);
                                    //快递下单明细结束
                                }

                            }

                            SqlMapper.Execute(conn, "delete T_SAL_WAYBILL_E where FWAYBILLID=@WayBillId;", new { WayBillId = wayBillModel.Id }, transaction);
                        }


                        #region 保存清关公司
                        //20230315 清关公司
                        if (wayBillModel.CustomsClearanceCollection != null && wayBillModel.CustomsClearanceCollection.Count > 0)
                        {
                            // Customs-clearance rows are keyed by waybill id. If any row exists
                            // the supplied entries are written as updates, otherwise they are
                            // inserted.
                            string querySql = $"select FWAYBILLID as Id  from T_SAL_WAYBILL_Q where FWAYBILLID=@WayBillId ; ";
                            List<long?> ExpressIdList = SqlMapper.Query<long?>(conn, querySql, new { WayBillId = wayBillModel.Id }, transaction).ToList();
                            List<CustomsClearanceModel> customsClearanceModels = wayBillModel.CustomsClearanceCollection.Select(item => new CustomsClearanceModel()
                            {
                                WayBillId = wayBillModel.Id,
                                UEN = item.UEN,
                                CompanyName = item.CompanyName,
                                CreaterId = wayBillModel.ModifierId
                            }).ToList();
                            if (ExpressIdList.Count > 0)
                            {
                                //update
                                SqlMapper.Execute(conn, @"update T_SAL_WAYBILL_Q set FUEN=@UEN,FCOMPANYNAME=@CompanyName,FCreaterId=@CreaterId 
                                                           where FWAYBILLID =@WayBillId", customsClearanceModels, transaction);
                            }
                            else if (!(ExpressIdList.Count > 0))
                            {
                                //insert
                                SqlMapper.Execute(conn, @"insert T_SAL_WAYBILL_Q(FWAYBILLID,FUEN,FCOMPANYNAME,FCreaterId)
                                                            values(@WayBillId,@UEN,@CompanyName,@CreaterId )", customsClearanceModels, transaction);
                            }
                        }
                        else if (wayBillModel.FormNO != null && wayBillModel.FormNO.ToUpper() == "WAYBILLDETAIL")// 运单详情修改
                        {
                            // On the detail page an empty clearance list removes the waybill's
                            // clearance rows.
                            SqlMapper.Execute(conn, @"delete T_SAL_WAYBILL_Q where FWAYBILLID=@WayBillId  ;", new
                            {
                                WayBillId = wayBillModel.Id,
                            }, transaction);
                        }
                        #endregion
                        // Quantity, weight, volume and declared value are recomputed from the
                        // volume and declaration child rows. For these three tenants a full-volume
                        // row counts as quantity 1, so rows (full, qty 5) and (qty 2) total 3.
                        if (oUserSession?.LoginCompany == "lanrerio" || oUserSession?.LoginCompany == "obmedor" || oUserSession?.LoginCompany == "branetix")
                        {
                            SqlMapper.Execute(conn, @"update t1 set FQTY=ISNULL((select sum(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        ,FTOTALDECLAREDVALUE=Isnull((select sum(FAMOUNT) as FAMOUNT from T_SAL_WAYBILL_D e  where e.FWAYBILLID=t1.FID),0)
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new
                            {
                                Id = wayBillModel.Id,
                            }, transaction);
                        }
                        else if (oUserSession?.LoginCompany == "elnelor")//不更新申报总值
                        {
                            // Same recomputation for one tenant, except the declared total is left
                            // unchanged.
                            SqlMapper.Execute(conn, @"update t1 set FQTY=ISNULL((select sum(FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                         --,FTOTALDECLAREDVALUE=Isnull((select sum(FAMOUNT) as FAMOUNT from T_SAL_WAYBILL_D e  where e.FWAYBILLID=t1.FID),0)
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new
                            {
                                Id = wayBillModel.Id,
                            }, transaction);
                        }
                        else
                        {
                            SqlMapper.Execute(conn, @"update t1 set FQTY=ISNULL((select sum(FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        ,FTOTALDECLAREDVALUE=Isnull((select sum(FAMOUNT) as FAMOUNT from T_SAL_WAYBILL_D e  where e.FWAYBILLID=t1.FID),0)
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new
                            {
                                Id = wayBillModel.Id,
                            }, transaction);
                        }

                        //修改运单时，如果运单没有业务员,取关联客户的业务员字段（如果有）
                        SqlMapper.Execute(conn, @"update t1 set FSALERID=(select isnull(FSALEERID,0) as FSALERID from T_BD_CUSTOMER t2 where FID= t1.FCUSTOMERID and isnull(FSALEERID,0)>0 )
                                            from T_SAL_WAYBILL t1 
                                            where isnull(FSALERID,0)<1 and isnull(FCUSTOMERID,0)>0 and t1.FID=@Id
                                                         ", new
                        {
                            Id = wayBillModel.Id,
                        }, transaction);

                        //修改待交货中国空运大包运单
                        SqlMapper.Execute(conn, @"update  T_SAL_WAYBILL set FSTATUS=@Status where  FSTATUS=@WaitCabinet and FSHIPPINGMETHODID=14 and FId=@Id
                                                         ", new
                        {
                            Id = wayBillModel.Id,
                            Status = WayBillStatus.WaitSip,
                            WaitCabinet = WayBillStatus.WaitCabinet,
                        }, transaction);

                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // When volume lines were sent, a DB waybill whose customer has an
                            // addition coefficient gets customer volume = volume × (1 +
                            // coefficient/100); volume 2.0 with coefficient 10 gives 2.2.
                            SqlMapper.Execute(conn, @"update t1 set t1.FCUSTOMERVOLUME=t1.FVOLUME*(1+isnull(t2.FAdditionCoefficient,0)*0.01) 
                            from T_SAL_WAYBILL as t1 
                            left join T_BD_CUSTOMER as t2 on t1.FCUSTOMERID=t2.FID
                            where isnull(t2.FADDITIONCOEFFICIENT,0)>0 and t1.FSHIPPINGMETHODID in
                            (select FID from T_BD_SUPPORTINFO where FNUMBER='DB') and t1.FID=@Id", new
                            {
                                Id = wayBillModel.Id,
                            }, transaction);
                        }

                        //修改入库轨迹时间
                        if (!string.IsNullOrWhiteSpace(wayBillModel.StorageDate) && wayBillModel.StorageDate != wayBillModel.CreateDate)
                        {
                            // Finds the inbound track by its support-info number and moves that
                            // track's time to StorageDate.
                            long? trackId = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                            string sqltrack = string.Format(@"update  T_SAL_WAYBILL_T set FCREATEDATE=@CreateDate,FCREATERID=@CreaterID where FWAYBILLID=@Id and FTRACKID=@TrackId;");
                            SqlMapper.Execute(conn, sqltrack, new
                            {
                                Id = wayBillModel.Id,
                                CreateDate = wayBillModel.StorageDate,//轨迹时间
                                CreaterID = wayBillModel.ModifierId,
                                TrackId = trackId,
                            }, transaction);
                        }


                        // The calls after the commit run outside the transaction, so a failure in
                        // them does not undo the saved waybill.
                        transaction.Commit();

                        // Sub-orders are refreshed only when a user session is given.
                        if (oUserSession != null) UpdateSubOrder(Convert.ToInt64(wayBillModel.Id), oUserSession); //20220125 依次运单保存时，一并更新次单的内容
                        if (oUserSession?.LoginCompany == "oblaria" || oUserSession?.LoginCompany == "alnotor" || oUserSession?.LoginCompany == "fenrodor"
                           || oUserSession?.LoginCompany == "八通" || oUserSession?.LoginCompany == "welrilio" || oUserSession?.LoginCompany == "melrolin")
                        {
                            // Goods names are refreshed for a fixed set of tenants; statistics are
                            // refreshed for every successful save.
                            UpdateWayBillGoodsName(Convert.ToInt64(wayBillModel.Id));//20230512 传统运单保存自动更新运单的品名
                        }

                        UpdateWayBillStatistics(Convert.ToInt64(wayBillModel.Id));
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // True only when the main UPDATE affected a row; validation failures surface as
            // exceptions instead.
            return result;
        }
    }
}
