/*
 * Creates one waybill from an operator-entered WayBillModel and returns the new waybill id. It
 * first normalises and checks the model in memory: marks, duplicate checks, customer and saler
 * fill-in, default status, stock and shipping channel. Many of these branches depend on
 * userSession.LoginCompany. It then opens one connection and transaction, runs postcode and
 * channel-number checks, inserts the header row under an id from getWaybillId, adds volume,
 * express-link and declare rows against that id, recomputes header totals from the volume rows,
 * writes fees through AddWaybillFee and commits. Sub-order sync, goods-name summary, the tracking
 * entry and the statistics refresh come after the commit and are not passed the connection or
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.Data.SqlClient;

using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data;
using log4net;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单数据访问层
    /// </summary>
    public partial class WayBillDALHelper
    {
        #region 添加运单

        /// <summary>
        /// 根据操作员添加运单,参数包含头表,明细表，运费，费用明细
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static long AddWayBillByOperator_CB(UserSession userSession, WayBillModel wayBillModel)
        {
            // Ends up holding the generated waybill id narrowed to int, which is both the return
            // value and the foreign key for every detail row; the -1 start value is replaced on
            // every path that reaches the header insert.
            int iResult = -1;
            // Begun as soon as the connection opens; every later write inside the using block
            // passes it so they commit or vanish together.
            IDbTransaction transaction = null;
            // Copied into ActualPayment only when positive, just before the fee rows are written.
            decimal dclNeedPayCost = 0;     //本次所需付款金额
            // This and the next two locals keep the fee values lifted off the model, so they can
            // be handed back to the model after the header insert.
            decimal fumigationCost = 0;     //熏蒸费
            decimal insuranceCost = 0;      //保险费
            decimal customsClearanceFee = 0;//报关费

            // The catch only rethrows, so any failure before Commit leaves the transaction
            // uncommitted; disposing the connection at the end of the using block then discards
            // every row written so far.
            try
            {
                dclNeedPayCost = 0;
                //判断是否集运客户
                if (!String.IsNullOrWhiteSpace(wayBillModel.Marks))    //判断大唛是否为空
                {
                    // Marks are normalised once so all later lookups compare the same form, e.g. "
                    // ab12 " becomes "AB12".
                    wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();
                    if (wayBillModel.OrderType == "传统运单")    //如果是点击直接预录单,不需进行判断
                    {
                        // Runs only when OrderType is the traditional-waybill value; a result of 1
                        // marks a consolidation customer, and such a customer may not open this
                        // kind of order.
                        long Is1Collection = CheckCustomerByMarks(wayBillModel.Marks);   //是否集运客户
                        if (Is1Collection == 1)                                          //集运客户不能建传统运单
                        {
                            throw new Exception("集运客户不可创建传统运单");
                        }
                    }

                    //相同唛头的传统运单未截单时不可重复创建
                    if (userSession.LoginCompany == "骐盛" &&
                        !string.IsNullOrWhiteSpace(wayBillModel.Marks))
                    {
                        wayBillModel.Marks = wayBillModel.Marks.Trim().ToUpper();
                        // For one login company, looks up open (IsComplete "0") traditional
                        // waybills with the same marks and FormNO "sy"; the result is filtered
                        // next.
                        List<V_WayBillModel> lstWayBillModelTempset = WayBillDALHelper.QueryWayBill(
                               userSession,
                               new V_WayBillModel
                               {
                                   Marks = wayBillModel.Marks,
                                   IsComplete = "0",
                                   FormNO = "sy",
                                   OrderType = "传统运单"
                               });

                        // Waybills already in Shipped status count as closed, so only the rest
                        // block creation; one remaining match is enough to throw.
                        List<V_WayBillModel> lstWayBillModelTemp = lstWayBillModelTempset.FindAll(x => x.Status != WayBillStatus.Shipped);

                        if (lstWayBillModelTemp.Count > 0)
                        {
                            throw new Exception("有相同唛头的传统运单未截单,不可重复创建.");
                        }
                    }

                    //自动补充客户和业务员信息
                    if (userSession.LoginCompany == "ENT" || userSession.LoginCompany == "亚泽" ||
                        userSession.LoginCompany == "正奇" || userSession.LoginCompany == "银合" ||
                        userSession.LoginCompany == "ETA" || userSession.LoginCompany == "凯普" ||
                        userSession.LoginCompany == "德羽" || userSession.LoginCompany == "通达" ||
                        userSession.LoginCompany == "诚邦" || userSession.LoginCompany == "ALLWIN"
                        )
                    {
                        // For the listed companies, if either SalerId or CustomerId is missing
                        // (null or below 1), both are overwritten from the first shipping-mark
                        // record, even when only one was missing. If neither lookup finds a
                        // record, both keep their old values.
                        if ((wayBillModel.SalerId == null || wayBillModel.SalerId < 1)
                            || (wayBillModel.CustomerId == null || wayBillModel.CustomerId < 1))
                        {
                            ShippingMarksModel lstCustomers = new ShippingMarksModel();
                            lstCustomers.Number = wayBillModel.Marks;
                            // First attempt matches the marks against the shipping-mark Number.
                            var lstCustomerList = QueryShippingMarks(lstCustomers);
                            if (lstCustomerList != null && lstCustomerList.Count > 0)
                            {
                                wayBillModel.CustomerId = lstCustomerList[0].CustomerId;
                                wayBillModel.SalerId = lstCustomerList[0].SaleerId;
                            }
                            else
                            {
                                // Number is cleared on the reused query model, so the second
                                // attempt matches the marks only against CustomerNumber.
                                lstCustomers.Number = null;
                                lstCustomers.CustomerNumber = wayBillModel.Marks;
                                lstCustomerList = QueryShippingMarks(lstCustomers);
                                if (lstCustomerList != null && lstCustomerList.Count > 0)
                                {
                                    wayBillModel.CustomerId = lstCustomerList[0].CustomerId;
                                    wayBillModel.SalerId = lstCustomerList[0].SaleerId;
                                }
                            }
                        }
                    }

                    //送货时，唛头=出仓号
                    if (userSession.LoginCompany == "大马物流")
                    {
                        // For one login company the warehouse number is taken straight from the
                        // marks, overwriting any Number the caller sent.
                        wayBillModel.Number = wayBillModel.Marks;
                    }
                }

                //这几个费改在另外一张表里,现在改回来
                fumigationCost = wayBillModel.FumigationCost != null ? Convert.ToDecimal(wayBillModel.FumigationCost) : 0;
                // These three fees are read into locals, treating null as 0, and set to null on
                // the model before the header insert. They are put back further down, only when
                // greater than 0, so AddWaybillFee receives them.
                insuranceCost = wayBillModel.InsuranceCost != null ? Convert.ToDecimal(wayBillModel.InsuranceCost) : 0;
                customsClearanceFee = wayBillModel.CustomsClearanceFee != null ? Convert.ToDecimal(wayBillModel.CustomsClearanceFee) : 0;
                wayBillModel.FumigationCost = null;
                wayBillModel.InsuranceCost = null;
                wayBillModel.CustomsClearanceFee = null;

                //解决录单空格问题
                if (userSession.LoginCompany == "凯普" || userSession.LoginCompany == "亚泽" ||
                    userSession.LoginCompany == "捷腾" || userSession.LoginCompany == "正奇" ||
                    userSession.LoginCompany == "八通" || userSession.LoginCompany == "弘丰马来" ||
                    userSession.LoginCompany == "德羽")
                {
                    // For the listed companies Number must be non-null here, since Trim is called
                    // on it; e.g. " ab-01 " is stored as "AB-01".
                    wayBillModel.Number = wayBillModel.Number.Trim().ToUpper();
                }

                //不允许提交重复的入仓单号
                if (userSession.LoginCompany == "德羽" || userSession.LoginCompany == "弘丰马来" || userSession.LoginCompany == "八通" ||
                    userSession.LoginCompany == "亚泽")
                {
                    // For the listed companies any existing waybill with the same Number aborts
                    // the insert; for the companies that also trim above, the check uses the
                    // normalised Number.
                    V_WayBillModel queryWbModel = QueryWayBillDetailByNumber(wayBillModel.Number);
                    if (queryWbModel != null)
                    {
                        throw new Exception("入仓单号已存在");
                    }
                }

                //运输方式
                SupportInfoModel lpSupportModel = CommonCache.GetSupportInfoById(Convert.ToInt64(wayBillModel.ShippingMethodId));
                // Status defaults to Instock only when there is no CombineNO and no status was
                // sent. The two company checks below set their own start status whatever the
                // caller sent.
                if (String.IsNullOrEmpty(wayBillModel.CombineNO) && (String.IsNullOrWhiteSpace(wayBillModel.Status)))
                {
                    wayBillModel.Status = WayBillStatus.Instock;
                }
                //初始状态为待核重
                if (userSession.LoginCompany == "启顺")
                {
                    wayBillModel.Status = WayBillStatus.WaitMeasured;
                }
                //初始状态为待入库
                if (userSession.LoginCompany == "ALLWIN")
                {
                    wayBillModel.Status = WayBillStatus.WaitSip;
                }

                // A missing or non-positive CompanyId falls back to the session's company.
                if (wayBillModel.CompanyId == null || wayBillModel.CompanyId <= 0)
                    wayBillModel.CompanyId = userSession.Company;
                // Returns the model, which is reassigned here so any channel it fills in is seen
                // by the rules below.
                wayBillModel = AutomaticRecodeShippingChannel(wayBillModel, userSession);//表头渠道为空,尝试自动带出
                // A null STOCKID counts as 0 before it is handed to QueryStockId.
                long fid_stock = wayBillModel.STOCKID == null ? 0 : Convert.ToInt32(wayBillModel.STOCKID);
                //尝试自动带出仓库
                if (userSession.LoginCompany == "蓝翼" || userSession.LoginCompany == "正奇")
                {
                    // For two login companies the stock id is replaced by whatever QueryStockId
                    // resolves from the current value, including 0.
                    wayBillModel.STOCKID = QueryStockId(userSession, fid_stock);
                }
                #region 带出运输渠道
                //增加运单自动带出运输渠道
                if (
                    (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0) &&
                    (
                        (wayBillModel.ShippingMethodId != null && wayBillModel.ShippingMethodId > 0)
                        &&
                        (
                            userSession.LoginCompany != "八通"
                        )
                    )
                   )
                {
                    // Channel inference runs only when no channel is set and a shipping method is.
                    // Every company except one takes the first channel listed for the method. If
                    // the query returns nothing, ShippingChannelId stays empty.
                    V_ShippingChannelModel query_m_ShippingChannel = new V_ShippingChannelModel() { ShippingMethodId = wayBillModel.ShippingMethodId };
                    var query_ShippingChannel = CommonDALHelper.QueryShippingChannel(query_m_ShippingChannel);
                    V_ShippingChannelModel m_ShippingChannel = query_ShippingChannel.FirstOrDefault();
                    if (m_ShippingChannel != null)
                    {
                        wayBillModel.ShippingChannelId = m_ShippingChannel.Id;
                    }
                }
                else if (
                (wayBillModel.ShippingChannelId == null || wayBillModel.ShippingChannelId <= 0) &&
                    (
                        (wayBillModel.ShippingMethodId != null && wayBillModel.ShippingMethodId > 0)
                        &&
                        (wayBillModel.PortId != null && wayBillModel.PortId > 0)
                        &&
                        (
                            userSession.LoginCompany == "八通"
                        )
                    )
                   )
                {
                    // The one excluded company also needs a PortId. It uses SearchShippingChannel
                    // with the whole model and takes the first result's ChannelId; an empty list
                    // leaves the channel unset.
                    var List_ShippingChannel = CommonDALHelper.SearchShippingChannel(wayBillModel, userSession);

                    if (List_ShippingChannel.Count > 0)
                    {
                        wayBillModel.ShippingChannelId = List_ShippingChannel[0].ChannelId;
                    }
                }
                #endregion
                #region 数据处理
                // One connection serves every read and write below, so all of them can share a
                // single transaction.
                using (SqlConnection Connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection must be open before BeginTransaction can be called on it.
                    if (Connection.State == ConnectionState.Closed)
                        Connection.Open();

                    transaction = Connection.BeginTransaction();

                    string sqlStr = "";
                    //录单的时候如果邮编和城市不匹配则报错
                    if (!String.IsNullOrWhiteSpace(wayBillModel.Postcode) && !String.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "伦凯")
                    {
                        // For one company a known postcode must match the city by its local, Thai
                        // or English name; e.g. if City equals any one of the three it passes. A
                        // postcode absent from T_BD_POSTCODE passes unchecked.
                        sqlStr = string.Format(@"select FCityName as  CityName,FCityThName CityThName,FCityEnName CityEnName from T_BD_POSTCODE where FPOSTCODE=@PostCode", new object[] { });

                        var postCodeModel = Connection.QueryFirstOrDefault<PostCodeModel>(sqlStr, new { PostCode = wayBillModel.Postcode }, transaction);
                        if (postCodeModel != null && postCodeModel.CityName != wayBillModel.City && postCodeModel.CityThName != wayBillModel.City && postCodeModel.CityEnName != wayBillModel.City)
                        {
                            throw new Exception("传入的邮编和城市不匹配，请检查");
                        }
                    }
                    else if (!String.IsNullOrWhiteSpace(wayBillModel.Postcode) && !String.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "KEC")
                    {
                        // Unlike the branch above, this company rejects any postcode that is not
                        // in T_BD_POSTCODE, and does not compare the city.
                        sqlStr = string.Format(@"select FPOSTCODE PostCode from T_BD_POSTCODE where FPOSTCODE=@PostCode ", new object[] { });

                        var postCodeModel = Connection.QueryFirstOrDefault<PostCodeModel>(sqlStr, new { PostCode = wayBillModel.Postcode }, transaction);
                        if (postCodeModel == null || String.IsNullOrWhiteSpace(postCodeModel.PostCode))
                        {
                            throw new Exception("传入的邮编不匹配，请检查");
                        }
                    }

                    //更新运输车次渠道运单号自动分配的状态
                    if (userSession != null && !String.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "银合")
                    {
                        string trackNO = null;
                        // For one company, the unused tracking number with the lowest FID is taken
                        // for this channel supplier. It is copied into TrackNO and marked used in
                        // the same transaction, so a later failure releases it. If there is no
                        // row, TrackNO is left as the caller sent it.
                        sqlStr = string.Format(@"select top 1 FEXPRESSNO as ExpressNO,FUSED as Used from T_BD_CHANNELNO where FUSED=0 and FSHIPPINGCHANNELID=@ChannelSupplierId
                                                               order by FUSED,FID;", new object[] { });

                        // The non-generic query returns a dynamic row, so Used and ExpressNO are
                        // resolved from the selected column aliases at run time.
                        var channelNo = Connection.QueryFirstOrDefault(sqlStr, new { ChannelSupplierId = wayBillModel.ChannelSupplierId }, transaction);


                        if (channelNo != null)
                        {
                            if (channelNo.Used == 1)
                                throw new Exception("成本渠道单号已经用完或者没设置，请检查！");

                            wayBillModel.TrackNO = channelNo.ExpressNO;
                            trackNO = channelNo.ExpressNO;

                            Connection.Execute("update T_BD_CHANNELNO set FUSED='1',FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE() where FEXPRESSNO=@ExpressNO;", new { ModifierId = wayBillModel.CreaterId, ExpressNO = channelNo.ExpressNO }, transaction);
                        }
                    }

                    //根据客户单号从数据库中查询，只允许存在一条记录
                    if (!String.IsNullOrWhiteSpace(wayBillModel.CustNumer) && userSession.LoginCompany != "伦凯")
                    {
                        // Customer order numbers must be unique across all waybills for every
                        // company except one; any existing row with a positive FID aborts the
                        // insert.
                        sqlStr = string.Format(@"select FID from T_SAL_WAYBILL where FCUSTNUMER=@CustNumer", new object[] { });
                        var fId = Connection.QueryFirstOrDefault<long?>(sqlStr, new { CustNumer = wayBillModel.CustNumer }, transaction);

                        if (fId != null && fId > 0)
                        {
                            throw new Exception(string.Format("客户单号{0}不可重复插入.", wayBillModel.CustNumer));
                        }
                    }
                    //自动导入客户业务员
                    if ((wayBillModel.CustomerId != null && wayBillModel.CustomerId > 0) && (wayBillModel.SalerId == null || wayBillModel.SalerId <= 0))
                    {
                        // When a customer is set but no saler is, the customer's saler is used. A
                        // blank value aborts the insert, and a non-numeric value makes
                        // Convert.ToInt32 throw FormatException.
                        sqlStr = string.Format(@"select FSALEERID as SalerId from T_BD_CUSTOMER where FID=@CustomerId;", new object[] { });
                        var CustomerId2SaleerID = Connection.QueryFirstOrDefault<string>(sqlStr, new { CustomerId = wayBillModel.CustomerId }, transaction);
                        if (string.IsNullOrWhiteSpace(CustomerId2SaleerID))         //所选客户没有销售员
                        {
                            throw new Exception(string.Format("所选客户没有销售员，请设置客户的业务员再下单"));
                        }
                        else
                        {
                            wayBillModel.SalerId = Convert.ToInt32(CustomerId2SaleerID);
                        }
                    }

                    //自动导入相关信息
                    if (wayBillModel.CustomerId != null && wayBillModel.CustomerId > 0)
                    {
                        // For one company, empty consignee details are filled from the customer's
                        // shipping-mark record. Tel, Postcode and Address are overwritten even if
                        // blank in the source; State and City only when the source has a value.
                        if (userSession.LoginCompany == "闽菲" && String.IsNullOrWhiteSpace(wayBillModel.Consignees))
                        {
                            //自动带出客户信息
                            ShippingMarksModel lstCustomers = new ShippingMarksModel();
                            lstCustomers.CustomerId = wayBillModel.CustomerId;
                            var lstCustomerList = QueryShippingMarks(lstCustomers);
                            if (lstCustomerList != null && lstCustomerList.Count > 0)
                            {
                                // Confirms the first returned record really belongs to this
                                // customer before copying its delivery details.
                                if (lstCustomerList[0].CustomerId == wayBillModel.CustomerId)
                                {
                                    wayBillModel.Consignees = lstCustomerList[0].ShipToContact;
                                    wayBillModel.Tel = lstCustomerList[0].ShipToTel;
                                    wayBillModel.Postcode = lstCustomerList[0].ShipToPostCode;
                                    wayBillModel.Address = lstCustomerList[0].ShipToAddr;
                                    //派送州(省)  可能是英文缩写，也可能是中文的
                                    if (!string.IsNullOrWhiteSpace(lstCustomerList[0].ShipToState)) wayBillModel.State = lstCustomerList[0].ShipToState;
                                    if (!string.IsNullOrWhiteSpace(lstCustomerList[0].ShipToCity)) wayBillModel.City = lstCustomerList[0].ShipToCity;

                                }
                            }
                        }
                    }

                    //查询业务员编码和港口编码
                    string searchSaleerNumber = "";
                    string searchPortid = "";
                    sqlStr = string.Format(@"select FCODE as SalerNumber from T_BD_STAFF where FID=@SalerId;", new object[] { });
                    // QueryFirstOrDefault yields null when no staff row matches, e.g. while
                    // SalerId is still null.
                    searchSaleerNumber = Connection.QueryFirstOrDefault<string>(sqlStr, new { SalerId = wayBillModel.SalerId }, transaction);
                    // The port lookup runs only when a port was given; without one the port number
                    // stays empty.
                    var sp = wayBillModel.PortId != null ? CommonCache.GetSupportInfoById(wayBillModel.PortId.Value) : null;
                    if (sp != null)
                    {
                        searchPortid = sp.Number;
                    }
                    //验证运单是否填写正确
                    wayBillModel = CheckedWaybill(wayBillModel, userSession);

                    //叉车费单独处理
                    long forkliftFee_jt = 0;
                    if (userSession.LoginCompany == "捷腾")
                    {
                        // For one company the forklift fee is lifted out like the other fees and
                        // restored after the header insert. A null gives 0, and a fractional value
                        // is rounded to a whole number, e.g. 12.6 becomes 13.
                        forkliftFee_jt = Convert.ToInt64(wayBillModel.ForkliftFee);
                        wayBillModel.ForkliftFee = null;
                    }

                    // Builds the column list and matching value placeholders for the header insert
                    // from the model; null means there is nothing to insert.
                    SearchFormateModel searchFormatModel = CommonFunctionHelper.GetSearchFormate<WayBillModel>(wayBillModel);
                    if (searchFormatModel == null)
                        throw new Exception("插入内容不能为空！");

                    // The id is produced here rather than by the database, so it is known before
                    // the insert and can be written into FID directly.
                    long fid = getWaybillId();
                    //增加雪花，带出ID

                    searchFormatModel.InsertField = searchFormatModel.InsertField.Replace("(", "(FID,");
                    // Each "(" in the column and value lists gets the id prepended, so both
                    // strings must hold exactly one opening parenthesis. Example:
                    // "(FNUMBER,FSTATUS)" becomes "(FID,FNUMBER,FSTATUS)", and "(@Number,@Status)"
                    // becomes "(123,@Number,@Status)" for id 123.
                    searchFormatModel.InsertValue = searchFormatModel.InsertValue.Replace("(", "(" + fid.ToString() + ",");

                    // The model supplies the named parameters referenced by the generated value
                    // list.
                    sqlStr = string.Format(@"insert T_SAL_WAYBILL {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormatModel.InsertField, searchFormatModel.InsertValue);

                    iResult = Connection.Execute(sqlStr, wayBillModel, transaction);
                    // Execute returned an affected-row count; it is replaced by the generated id,
                    // which all detail rows and logs below use.
                    iResult = Convert.ToInt32(fid);

                    // 操作日志

                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = wayBillModel.CreaterId,
                        BillId = iResult,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Create,
                        Contents = string.Format("操作录单新增运单{0}", wayBillModel.Id),
                        JsonData = "",
                    }, Connection, transaction);

                    // Logs the model as it was sent to the header insert, i.e. with the lifted
                    // fees already nulled.
                    logger.Info("操作录单新增运单参数" + JsonConvert.SerializeObject(wayBillModel));

                    // With a non-positive id nothing below runs, Commit is never reached, and the
                    // header row is discarded when the connection is disposed.
                    if (iResult > 0)
                    {
                        // Runs before any detail rows exist; statistics are recalculated after
                        // commit by UpdateWayBillStatistics.
                        InsertWayBillStatistics(iResult);
                        //插入体积表
                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // Volume rows: a null weight becomes 0, PCS defaults to 1, and
                            // UnitWeight falls back to Weight and then 0. GoodsName is cut to 200
                            // characters, e.g. a 250-character name keeps its first 200.
                            var iResult_V = wayBillModel.VolumeCollection.Select(item =>
                            {
                                return new WayBillVolumeModel
                                {
                                    ExpressNumber = item.ExpressNumber,
                                    WayBillId = iResult,
                                    Length = item.Length,
                                    Width = item.Width,
                                    Height = item.Height,
                                    Volume = item.Volume,
                                    Weight = item.Weight == null ? 0 : item.Weight,
                                    QTY = item.QTY,
                                    IsFullVolume = item.IsFullVolume,
                                    GoodsName = !string.IsNullOrWhiteSpace(item.GoodsName) && item.GoodsName.Length > 200 ? item.GoodsName.Substring(0, 200) : item.GoodsName,
                                    GoodsEnName = item.GoodsEnName,
                                    PCS = item.PCS ?? 1,
                                    Picture = item.Picture,
                                    Remarks = item.Remarks,
                                    UnitWeight = item.UnitWeight ?? (item.Weight ?? 0)
                                };
                            }).ToList();

                            // Given a list, Dapper runs the insert once per element, all inside
                            // the transaction.
                            Connection.Execute(@"insert T_SAL_WAYBILL_V(FExpressNumber,FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FGOODSNAME,FGoodsEnName,FPCS,FPicture,FRemarks,FUnitWeight)
                                                            values(@ExpressNumber,@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@GoodsName,@GoodsEnName,@PCS,@Picture,@Remarks,@UnitWeight)", iResult_V, transaction);
                        }

                        //插入WayBillExpressModel
                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0)
                        {
                            //去重
                            wayBillModel.ExpressCollection = wayBillModel.ExpressCollection
                            .Where((x, i) => wayBillModel.ExpressCollection.FindIndex(z => z.ExpressId == x.ExpressId) == i)
                            .ToList();

                            // The collection was just reduced to the first entry of each ExpressId
                            // (FindIndex equals the position only for the first), e.g. ids 5, 7, 5
                            // become 5, 7. Link rows are built from the reduced list.
                            var wbeModel = wayBillModel.ExpressCollection.Select(item => new WayBillExpressModel
                            {
                                WayBillId = iResult,
                                ExpressId = item.ExpressId
                            }).ToList();

                            var lstIds = wayBillModel.ExpressCollection.Select(a => a.ExpressId).ToList();

                            //判断单号是否已申请过
                            sqlStr = string.Format(@"select FEXPRESSNO as ExpressNo  from T_SAL_DELIVERYEXPRESS where FID in @ExpressId and isnull(FISORDER,'') <>'';", new object[] { });
                            // Dapper expands the id list for the IN clause. Any express already
                            // carrying a non-empty FISORDER aborts the whole insert and reports
                            // the first such number. After this check the express links are
                            // inserted and the express rows flagged ApplyforShipment. Declare rows
                            // are then copied from each linked express's product lines, priced in
                            // the currency row named 人民币 with rate 1 and amount = unit price ×
                            // quantity, e.g. 2.50 × 3 = 7.50.
                            var isOrder = Connection.QueryFirstOrDefault<string>(sqlStr, new { ExpressId = lstIds }, transaction);
                            if (!string.IsNullOrEmpty(isOrder))
                            {
                                throw new Exception(string.Format("单号{0}已申请打包，不能重复申请打包！", isOrder));
                            }

                            // 一次性插入关系表
                            Connection.Execute(@"insert T_SAL_WAYBILL_E(FWAYBILLID,FEXPRESSID)
                                                            values(@WayBillId,@ExpressId)", wbeModel, transaction);

                            // 一次性更新快递表
                            Connection.Execute("update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;", new { Status = ExpressStatus.ApplyforShipment, Ids = lstIds }, transaction);

                            // 一次性插入快递品名表
                            Connection.Execute(@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY) 
                                            select b.FWAYBILLID,a.FPRODUCTNAME,a.FQTY,a.FUNITPRICE,(a.FUNITPRICE*a.FQTY)as FAmount,c.FId as  FCURRENCYID,1 as FEXCHANGERATE,
                                            'others' as FDeclareEnName ,1 as FOutQTY
                                            from T_BD_CURRENCY c, T_SAL_DELIVERYEXPRESS_P a 
                                            left join T_SAL_WAYBILL_E b on b.FEXPRESSID=A.FEXPRESSID
                                                WHERE b.FWAYBILLID=@Id and c.FNAME='人民币'
                                                            ", new { Id = iResult }, transaction);

                            // 操作日志
                            foreach (var item in wbeModel)
                            {
                                // One log entry per linked express, each carrying the full model
                                // as JSON and naming the waybill it was ordered into.
                                List<OperationLogModel> lstOperationModel = new List<OperationLogModel>();
                                lstOperationModel.Add(new OperationLogModel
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
                                CommonDALHelper.WriteOperateLog_E(lstOperationModel, Connection, null);
                                logger.Info(JsonConvert.SerializeObject(lstOperationModel));
                            }
                        }

                        //插入WaybillDeclare
                        if (wayBillModel.DeclareCollection != null && wayBillModel.DeclareCollection.Count > 0)
                        {
                            // Declare lines sent with the model are added to T_SAL_WAYBILL_D next
                            // to any lines copied from express products above.
                            var wbdModel = wayBillModel.DeclareCollection.Select(item => new WayBillDeclareModel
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

                            // 一次性插入报关表
                            Connection.Execute(@"insert T_SAL_WAYBILL_D(FWAYBILLID,FDECLARENAME,FQTY,FPRICE,FAMOUNT,FCURRENCYID,FEXCHANGERATE,FDECLAREENNAME,FOUTQTY)
                                                            values(@WayBillId,@DeclareName,@QTY,@Price,@Amount,@CurrencyId,@ExchangeRate,@DeclareEnName,@OutQTY)", wbdModel, transaction);
                        }

                        //部分公司整件体积按1件计数
                        string waybillidString = iResult.ToString();
                        // Header quantity, weight and volume are rebuilt from the volume rows,
                        // with 0 when there are none. For these three companies a full-volume row
                        // counts as one piece. Example: a full-volume row with QTY 5 plus a normal
                        // row with QTY 3 gives 4, where the other branch gives 8. The same batch
                        // copies the channel supplier from the channel entry when it is non-zero.
                        if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "正奇" || userSession.LoginCompany == "迦德利")
                        {
                            Connection.Execute(@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id;
                                                        update a  set a.FCHANNELSUPPLIERID = b.FCHANNELSUPPLIERID
                                                        from T_SAL_WAYBILL a left
                                                        join T_BD_SHIPPINGCHANNELENTRY b on
                                                        a.FSHIPPINGCHANNELID = b.FID  where a.FID = @Id and isnull(b.FCHANNELSUPPLIERID,0)<> 0", new { @Id = iResult }, transaction);

                        }
                        else
                        {
                            // Same recalculation with every row's QTY summed as is; weight and
                            // volume are rounded to 3 decimals, and the customer volume starts as
                            // the raw volume sum.
                            Connection.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3),SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id;
                                                        update a  set a.FCHANNELSUPPLIERID = b.FCHANNELSUPPLIERID
                                                        from T_SAL_WAYBILL a left
                                                        join T_BD_SHIPPINGCHANNELENTRY b on
                                                        a.FSHIPPINGCHANNELID = b.FID  where a.FID = @Id and isnull(b.FCHANNELSUPPLIERID,0)<> 0", new { @Id = iResult }, transaction);
                        }
                        //更新体积表
                        if (wayBillModel.VolumeCollection != null && wayBillModel.VolumeCollection.Count > 0)
                        {
                            // Must follow the totals update, which resets FCUSTOMERVOLUME to the
                            // raw sum. For the shipping method numbered "DB" and a customer
                            // coefficient above 0, the customer volume becomes volume × (1 +
                            // coefficient/100), e.g. 2.000 with 10 gives 2.2.
                            Connection.Execute(@"update t1 set t1.FCUSTOMERVOLUME=t1.FVOLUME*(1+isnull(t2.FAdditionCoefficient,0)*0.01) 
                            from T_SAL_WAYBILL as t1 
                            left join T_BD_CUSTOMER as t2 on t1.FCUSTOMERID=t2.FID
                            where isnull(t2.FADDITIONCOEFFICIENT,0)>0 and t1.FSHIPPINGMETHODID in
                            (select FID from T_BD_SUPPORTINFO where FNUMBER='DB') and t1.FID=@Id", new { Id = iResult }, transaction);
                        }

                        //団购单更新状态
                        if (wayBillModel.ExpressCollection != null && wayBillModel.ExpressCollection.Count > 0 && string.IsNullOrEmpty(wayBillModel.CombineNO))
                        {
                            // When there is no CombineNO, the same ApplyforShipment flag is
                            // written again on the linked express rows.
                            var lstIds = wayBillModel.ExpressCollection.Select(i => i.ExpressId).ToList();
                            // 一次性更新快递表
                            Connection.Execute("update T_SAL_DELIVERYEXPRESS set FISORDER=@Status where FID in @Ids;", new { Status = ExpressStatus.ApplyforShipment, Ids = lstIds }, transaction);
                        }

                        //设置返回值
                        wayBillModel.Id = iResult;
                        // Fees lifted off the model earlier are put back only when positive, so
                        // AddWaybillFee sees them while the header row keeps them null.
                        if (dclNeedPayCost > 0)
                        {
                            wayBillModel.ActualPayment = dclNeedPayCost;
                        }
                        if (fumigationCost > 0)
                        {
                            wayBillModel.FumigationCost = fumigationCost;
                        }
                        if (insuranceCost > 0)
                        {
                            wayBillModel.InsuranceCost = insuranceCost;
                        }
                        if (customsClearanceFee > 0)
                        {
                            wayBillModel.CustomsClearanceFee = customsClearanceFee;
                        }
                        if (forkliftFee_jt > 0)
                        {
                            wayBillModel.ForkliftFee = forkliftFee_jt;
                        }

                        // Fee rows are written on the same connection and transaction; a false
                        // result aborts, so the waybill and all its details are discarded with it.
                        bool addWayBillFeeIsSucceed = AddWaybillFee(wayBillModel, transaction, Connection);

                        if (addWayBillFeeIsSucceed == false)
                        {
                            throw new Exception("添加运单运费信息失败");
                        }

                        // From here on the waybill is saved. An exception thrown by the calls
                        // below still reaches the caller, even though the data stays committed.
                        transaction.Commit();

                        //存在子母件关系时，需要同步修改
                        UpdateSubOrder(iResult, userSession);

                        //汇总商品
                        if (userSession.LoginCompany == "闽菲" || userSession.LoginCompany == "华顺国际" ||
                            userSession.LoginCompany == "伦凯" || userSession.LoginCompany == "八通" ||
                             userSession.LoginCompany == "通达" || userSession.LoginCompany == "德羽" ||
                                    userSession.LoginCompany == "诚邦" || userSession.LoginCompany == "ALLWIN"
                            )
                        {
                            // For the listed companies the goods names of the saved waybill are
                            // summarised.
                            UpdateWayBillGoodsName(iResult);
                        }

                        // The first tracking entry uses support info "EIBF" when the status is
                        // Forecast and "YDRK" otherwise; lpSupportModel is reused for this.
                        if (!String.IsNullOrWhiteSpace(wayBillModel.Status) && wayBillModel.Status == WayBillStatus.Forecast)
                        {
                            lpSupportModel = CommonCache.GetSupportInfoBySupportInfoNumber("EIBF");
                        }
                        else
                        {
                            lpSupportModel = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK");
                        }


                        // Adds the first tracking entry after commit. The next call then
                        // recalculates the waybill's statistics now that its detail rows exist.
                        TrackDALHelper.AddWayBillTrack(new SupportTrackModel()
                        {
                            WayBillId = iResult,
                            TrackId = lpSupportModel.Id,
                            Token = wayBillModel.Token
                        }, userSession);

                        //再次计算一遍基础统计数据
                        UpdateWayBillStatistics(Convert.ToInt64(wayBillModel.Id));

                    }

                }
                #endregion
            }

            catch (Exception ex)
            {
                // Passes every failure up to the caller; no value is returned in that case.
                throw (ex);
            }

            // The id of the committed waybill, or a non-positive value if the header id was not
            // positive.
            return iResult;
        }
        
        #endregion

    }
}
