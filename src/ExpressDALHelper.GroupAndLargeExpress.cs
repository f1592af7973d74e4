/*
 * Reads and writes parcel records in the express-delivery tables through Dapper on SQL Server
 * connections. QueryGroupExpress moves several filter values out of the model before the generic
 * condition builder sees it, then appends them to the WHERE text as named parameters and runs one
 * joined list query. QueryExpressById loads one parcel through QueryExpress and then attaches its
 * volume lines and product lines. AddLargeExpress books a batch of parcel numbers into stock
 * inside one transaction, updating a waiting record or inserting a new one. QueryLargeExpress
 * reads large-express rows and, when the shipping mark resolves to one country or one salesperson,
 * copies that value onto every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Transactions;
using log4net;
using System.Net.NetworkInformation;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// Changes the caller's model: Status, Company, SaleerId, OrderType, StorageDate and
        /// ShelfStatus are set to null once read, and BegEndDate and Keywords can be rewritten. A
        /// caller reusing the same model afterwards sees these changes.
        /// </summary>
        public static List<ExpressModel> QueryGroupExpress(ExpressModel expressModel, UserSession userSession = null)
        {
            var modelList = new List<ExpressModel>();
            try
            {
                var status = "";
                // Status is taken out of the model and applied later as an IN list, so "1,2"
                // becomes two values to match.
                if (expressModel != null && (!string.IsNullOrWhiteSpace(expressModel.Status)))
                {
                    status = expressModel.Status;
                    expressModel.Status = null;
                }
                var customerId = "";
                // Company is moved out whenever the model is non-null, even if it is empty. It is
                // used later as a comma-separated company list.
                if (expressModel != null)
                {
                    customerId = expressModel.Company;
                    expressModel.Company = null;
                }

                var saleerIds = "";
                // A salesperson id is moved only when it is positive. Zero or null adds no
                // salesperson filter.
                if (expressModel != null && expressModel.SaleerId != null && expressModel.SaleerId > 0)
                {
                    saleerIds = $"{expressModel.SaleerId}";
                    expressModel.SaleerId = null;
                }

                var orderType = "";
                if (expressModel != null && (!string.IsNullOrWhiteSpace(expressModel.OrderType)))
                {
                    orderType = expressModel.OrderType;
                    expressModel.OrderType = null;
                }
                var storageDate = "";
                // StorageDate is expected as a "begin - end" range string. It is applied after the
                // keyword check, which can clear it.
                if (!string.IsNullOrWhiteSpace(expressModel.StorageDate))
                {
                    storageDate = expressModel.StorageDate;
                    expressModel.StorageDate = null;
                }
                // The " 1=1 " seed lets every later condition be appended with a leading " and ",
                // whichever ones apply.
                var queryField = " 1=1 ";
                // Built after the special filters are cleared. Every extra named parameter below
                // is added to this same object.
                var parameters = new DynamicParameters(expressModel);
                //上架状态
                if (!string.IsNullOrEmpty(expressModel.ShelfStatus))
                {

                    // "0" keeps rows with a null or empty shelf number, and "1" keeps rows that
                    // have one. Any other value adds nothing but is still cleared.
                    if (expressModel.ShelfStatus == "0")
                    {
                        queryField += string.Format($" and isnull(a.{nameof(expressModel.ShelfNO)},'')='' ");
                    }
                    else if (expressModel.ShelfStatus == "1")
                    {
                        queryField += string.Format($" and isnull(a.{nameof(expressModel.ShelfNO)},'')<>'' ");
                    }
                    expressModel.ShelfStatus = null;
                }
                var sf = CommonFunctionHelper.GetSearchFormate(expressModel);

                // When the builder reports a primary-key field, only the Id condition is added and
                // the builder's other query conditions are dropped.
                if (!string.IsNullOrWhiteSpace(sf.PKField))
                {
                    queryField += string.Format($" and {nameof(expressModel.Id)}=@{nameof(expressModel.Id)}");
                }
                else if (!string.IsNullOrWhiteSpace(sf.QueryField))
                    queryField += " and " + sf.QueryField;

                // A keyword search clears both date ranges, so keyword results are not limited by
                // creation or storage date.
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    expressModel.BegEndDate = null;
                    storageDate = null;
                }
                if (!string.IsNullOrWhiteSpace(expressModel.BegEndDate))
                {
                    // The range must contain the " - " separator. A value without it splits into
                    // one element, and dates[1] throws IndexOutOfRangeException.
                    var dates = expressModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF(dd, CreateDate, begin)<=0 keeps rows created on or after the begin
                    // day. DATEDIFF(dd, CreateDate, end)>=0 keeps rows created on or before the
                    // end day. Both ends are inclusive whole days, whatever the time of day.
                    queryField += " and DATEDIFF(dd,CreateDate,@QueryBegDate)<=0 and DATEDIFF(dd,CreateDate,@QueryEndDate)>=0 ";
                    parameters.Add("QueryBegDate", dates[0]);
                    parameters.Add("QueryEndDate", dates[1]);
                }
                // Same inclusive day-range logic as the creation range, applied to StorageDate.
                if (!string.IsNullOrWhiteSpace(storageDate))
                {
                    var storageDateSplit = storageDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    queryField += " and DATEDIFF(dd,StorageDate,@QueryStorageBegDate)<=0 and DATEDIFF(dd,StorageDate,@QueryStorageEndDate)>=0 ";
                    parameters.Add("QueryStorageBegDate", storageDateSplit[0]);
                    parameters.Add("QueryStorageEndDate", storageDateSplit[1]);
                }

                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    // Wrapping in % turns the keyword into a contains-match for LIKE comparisons.
                    expressModel.Keywords = string.Format($"%{expressModel.Keywords}%");
                    // The keyword condition for this form is appended to queryField through the
                    // ref argument.
                    var sql = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryExpress,  ref queryField);
                }
                if (!string.IsNullOrWhiteSpace(status))
                {
                    // Dapper expands the string array into an IN (...) list of separate
                    // parameters.
                    queryField += " and Status in @QueryStatusList ";
                    parameters.Add("QueryStatusList", status.Split(','));
                }
                if (!string.IsNullOrWhiteSpace(saleerIds))
                {
                    // t1 is the customer subquery in the main SQL. Parcels whose customer has no
                    // salesperson (null or 0) also match.
                    queryField += " and (t1.SaleerId =@QuerySaleerId or isnull(t1.SaleerId,0)=0)";
                    parameters.Add("QuerySaleerId", saleerIds);
                }
                if (!string.IsNullOrWhiteSpace(orderType))
                {
                    // For this order-type value, every row whose OrderType differs from the fixed
                    // excluded value matches, including null or empty ones. Any other value is
                    // matched exactly.
                    if (orderType == "集运运单")
                    {
                        queryField += $" and isnull(OrderType,'') <>'传统运单'";
                    }
                    else
                    {
                        queryField += " and OrderType =@QueryOrderType";
                        parameters.Add("QueryOrderType", orderType);
                    }
                }
                // The company list applies only when no positive CustomerId is set, since a single
                // customer already narrows the result.
                if (!string.IsNullOrWhiteSpace(customerId) && (expressModel.CustomerId == null || expressModel.CustomerId <= 0))
                {
                    queryField += " and CompanyId in @QueryCompanyIds ";
                    parameters.Add("QueryCompanyIds", customerId.Split(','));
                }
                // Limits rows to the session's companies plus rows with no company. It can apply
                // together with the explicit company list above, and then both must hold.
                if (userSession != null && (expressModel.CustomerId == null || expressModel.CustomerId <= 0))
                {
                    queryField += " and (CompanyId in @QueryAllCompanyIds or isnull(CompanyId,0)=0) ";
                    parameters.Add("QueryAllCompanyIds", userSession.AllCompany.Split(','));
                }
                // Appends the default process-status condition for the form number to queryField
                // through the ref argument.
                CommonFunctionDALHelper.GetDefaultProcessStatus(expressModel.FormNO, ref queryField);
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Alias b sums the volume lines of each parcel; a parcel without lines gets
                    // weight 0, volume 0 and quantity 1. Alias c picks the highest image id, or
                    // '0' when there is none. CustomerVolume adds the customer's percentage
                    // coefficient: volume 2 with coefficient 10 gives 2 × 1.10 = 2.2. Rows of the
                    // excluded express company are never returned, and results are newest Id
                    // first.
                    var sql = string.Format($@"select isnull(ImageId,'0') as ImageId,Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,Status,ImageUri,Remarks,OrderType,ExpressCompany
                                                ,GoodsName,GoodsNatureId,GoodsNatureName,BatchNumber,RejectStatus,isnull(b.Weight,0) as Weight,isnull(b.Volume,0) as Volume,isnull(b.QTY,1) as QTY,IsForecast
                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate,PrintCount
                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate,OrderNumber,OrderStatus,PCS,GoodsValue
                                                ,b.Volume*(1+isnull(t1.AdditionCoefficient,0)*0.01) as CustomerVolume,a.ModifyName,t1.SaleerId,CompanyName,IsOrder,PostStationName,GroupId
                                                from V_SAL_DeliveryExpress a left join 
                                                (select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b
                                                    on b.FEXPRESSID =a.Id left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 
                                                    left join (select FEXPRESSID, max(FID) as ImageId from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as c on a.Id=c.FEXPRESSID 
                                                where ISNULL(ExpressCompany,'')<>'自送' and  {queryField} order by Id Desc ;", queryField);
                    modelList = con.Query<ExpressModel>(sql, parameters).ToList();
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return modelList;
        }
        /// <summary>
        /// A null id throws before any query runs. If no parcel matches, FirstOrDefault yields
        /// null, and null is returned without loading child lines.
        /// </summary>
        public static ExpressModel QueryExpressById(long? ExpressId, UserSession user = null)
        {
            var model = new ExpressModel();
            try
            {
                if (!ExpressId.HasValue)
                {
                    throw new Exception($"传入参数不对，快递Id必传！");
                }
                // Only a login company containing this marker passes the session on to
                // QueryExpress. All others query without session-based company limits.
                if (user != null && user.LoginCompany.Contains("北辰"))
                {
                    model = QueryExpress(new ExpressModel { Id = ExpressId.Value }, user).FirstOrDefault();
                }
                else
                {
                    model = QueryExpress(new ExpressModel { Id = ExpressId.Value }, null).FirstOrDefault();
                }
                if (model != null)
                {
                    using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        var sql = string.Format($@"select FID as Id,FEXPRESSID as ExpressId,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height
										,FVOLUME as Volume,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume 
											from T_SAL_DELIVERYEXPRESS_V
											where FEXPRESSID=@ExpressId ;");
                        // For login companies containing either marker, the same volume query also
                        // returns each line's unit weight.
                        if (user != null && !string.IsNullOrEmpty(user.LoginCompany))
                        {
                            if (user.LoginCompany.Contains("远通") || user.LoginCompany.Contains("Fabrikam"))
                            {
                                sql = string.Format($@"select FUnitWeight as UnitWeight, FID as Id,FEXPRESSID as ExpressId,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height
										,FVOLUME as Volume,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume 
											from T_SAL_DELIVERYEXPRESS_V
											where FEXPRESSID=@ExpressId ;");
                            }
                        }
                        model.VolumeCollection = new List<ExpressVModel>();
                        // Volume lines are the per-piece dimension, weight and quantity rows of
                        // the parcel, loaded on the same connection.
                        model.VolumeCollection = con.Query<ExpressVModel>(sql, new { ExpressId }).ToList();

                        // Product lines hold the declared product name, unit price and quantity
                        // for the parcel.
                        sql = string.Format($@"select FEXPRESSID AS ExpressId,FProductName ProductName,FUNITPRICE UnitPrice ,FQTY QTY  FROM T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@ExpressId ;");
                        model.ProductCollection = new List<ExpressPModel>();
                        model.ProductCollection = con.Query<ExpressPModel>(sql, new { ExpressId }).ToList();
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return model;
        }
        /// <summary>
        /// Loads shipment details for a list of parcel ids, which Dapper expands into an IN list.
        /// </summary>
        public static List<ExpressModel> QueryApplyforShipmentDetail(List<string> IdCollection)
        {
            var modelList = new List<ExpressModel>();
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Quantity is summed over a parcel's volume lines. Length, width and height
                    // are each the maximum over those lines, so the three can come from different
                    // lines.
                    var sql = string.Format($@"select Length,Width,Height,Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,Status,ImageUri,Remarks
                                                ,GoodsName,GoodsNatureId,GoodsNatureName,b.FQTY as Qty,CompanyName,CompanyId,GoodsValue
                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate
                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate
                                                from V_SAL_DeliveryExpress a left join (select FEXPRESSID,sum(FQTY) as FQTY ,max(FLENGTH) Length,max(FWIDTH) Width,max(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID)
                                                    b on a.Id=b.FEXPRESSID 
                                                where  Id in @Id;");
                    modelList = con.Query<ExpressModel>(sql, new { Id = IdCollection }).ToList();
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return modelList;
        }
        /// <summary>
        /// 快递入库
        /// </summary>
        public static bool AddLargeExpress(LargeExpressModel largeExpressModel, UserSession userSession)
        {
            // Books every numbered entry of the batch into stock. The result is true only after
            // the whole batch commits.
            var result = false;
            try
            {
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // BeginTransaction needs an open connection, so it is opened explicitly here.
                    if (con.State == ConnectionState.Closed) con.Open();
                    // One transaction covers the whole batch. Any exception before Commit leaves
                    // every entry of the batch unwritten.
                    IDbTransaction transaction = con.BeginTransaction();
                    foreach (LargeExpressEntryModel entry in largeExpressModel.ExpressCollection)
                    {
                        var expressDataModel = new ExpressModel();
                        // Entries with a blank express number are skipped without any check or
                        // write.
                        if (string.IsNullOrWhiteSpace(entry.ExpressNO))
                        {
                        }
                        else
                        {
                            // The number returned by UpdateExpressNO replaces the entry's number
                            // and is used by every check and write below.
                            entry.ExpressNO = UpdateExpressNO(entry.ExpressNO, userSession, con, transaction);
                            var sql = string.Format($@"select FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO and FSTATUS<>@Status;");
                            // These checks use the open connection and transaction, so parcels
                            // written earlier in the same batch are visible to them.
                            var idSource = con.Query(sql, new { ExpressNO = entry.ExpressNO, Status = ExpressStatus.Waitstock }, transaction).ToList();
                            // A record with this number in any status other than waiting means it
                            // is already in stock. The exception aborts the whole batch.
                            if (idSource != null && idSource.Count > 0)
                            {
                                throw new Exception($@"快递单{entry.ExpressNO}已入库！");
                            }
                            expressDataModel.ExpressNO = entry.ExpressNO;
                            expressDataModel.Status = ExpressStatus.Instock;
                            expressDataModel.ExpressType = "小件货";
                            // Exactly one waiting record means a pre-announced parcel, which is
                            // updated to in-stock. Zero or several waiting records lead to a new
                            // insert instead.
                            var sql2 = string.Format($@"select FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO  and FSTATUS=@Status ;");
                            var idSource2 = con.Query(sql2, new { ExpressNO = entry.ExpressNO, Status = ExpressStatus.Waitstock }, transaction).ToList();
                            if (idSource2 != null && idSource2.Count == 1)
                            {
                                expressDataModel.Id = idSource2[0].Id;
                                // Id is set first, so the builder produces a primary-key WHERE
                                // clause and the update touches only that record.
                                SearchFormateModel conditionModel = CommonFunctionHelper.GetSearchFormate(expressDataModel);
                                if (conditionModel == null) throw new Exception("插入内容不能为空！");
                                sql = string.Format($@"Update T_SAL_DELIVERYEXPRESS set {conditionModel.UpdateField}
                                                            where  {conditionModel.PKField};");
                                var result2 = con.Execute(sql, expressDataModel, transaction);
                                result = result2 > 0;
                            }
                            else
                            {
                                SearchFormateModel conditionModel = CommonFunctionHelper.GetSearchFormate(expressDataModel);
                                if (conditionModel == null) throw new Exception("插入内容不能为空！");
                                sql = string.Format($@"insert T_SAL_DELIVERYEXPRESS {conditionModel.InsertField}
                                                            values {conditionModel.InsertValue};SELECT SCOPE_IDENTITY();");
                                // SCOPE_IDENTITY returns the new row's id in the same scope. A
                                // positive value confirms the insert.
                                var result2 = con.QueryFirstOrDefault<int>(sql, expressDataModel, transaction);
                                result = result2 > 0;
                                if (result)
                                {
                                    // Only for this exact login company, a push record for the new
                                    // parcel is written on the same connection and transaction, so
                                    // it commits or fails with the batch.
                                    if (userSession.LoginCompany == "远通")
                                        EvmedorDALHelper.InsertPushData(result2, expressDataModel.ExpressNO, "", transaction, con);
                                }
                            }
                            var weChatModel = new WuKongPushData
                            {
                                customerid = expressDataModel.CustomerId,
                                expressno = expressDataModel.ExpressNO,
                                status = "已入库",

                            };
                            var json = JsonConvert.SerializeObject(weChatModel);
                        }
                    }
                    // result is set to true after Commit, whatever the per-entry results were. A
                    // batch made only of blank numbers also returns true.
                    transaction.Commit();
                    result = true;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return result;
        }
        /// <summary>
        /// Filters the large-express view through the generic condition builder. When a primary key
        /// is present, only Id is used as the condition.
        /// </summary>
        public static List<V_LargeExpressModel> QueryLargeExpress(LargeExpressModel largeExpressModel)
        {
            var dataSource = new List<V_LargeExpressModel>();
            try
            {
                SearchFormateModel conditionModel = CommonFunctionHelper.GetSearchFormate(largeExpressModel);
                var queryWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(conditionModel.PKField))
                {
                    queryWhere += string.Format($" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(conditionModel.QueryField)) queryWhere += " and " + conditionModel.QueryField;
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sql = string.Format($@"select Id,ShippingMarksNO,EntryId,ExpressNO from V_SAL_LargeExpressRecords
                                                                where  {queryWhere};");
                    // The model supplies the values for the builder's named parameters.
                    dataSource = con.Query<V_LargeExpressModel>(sql, largeExpressModel).ToList();
                    //获取目的地
                    if (dataSource != null && dataSource.Count > 0)
                    {
                        // The destination lookup uses the filter's ShippingMarksNO, not each row's
                        // own mark. It considers only shipping marks and customers that are not
                        // disabled.
                        sql = string.Format($@"select t1.FNUMBER as ShippingMarksNO,t1.FSHIPTOCOUNTRY as Country,t2.FSALEERID as SaleerId 
                                                        from T_BD_SHIPPINGMARKS t1
                                                        inner join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FID
                                                        where t1.FFORBIDSTATUS=0 and t2.FFORBIDSTATUS=0 and t1.FNUMBER=@ShippingMarksNO;");
                        var dataSource3 = CommonDALHelper.QueryData(sql, new { ShippingMarksNO = largeExpressModel.ShippingMarksNO }).ToList();

                        if (dataSource3 != null && dataSource3.Count > 0)
                        {
                            // A country is assigned only when exactly one distinct value is found,
                            // and then it goes to every row. Zero or several distinct values leave
                            // PortId unset.
                            var PortId = dataSource3.Select(item => Convert.ToString(item.Country)).Distinct().ToList();
                            if (PortId != null && PortId.Count == 1)
                            {
                                foreach (V_LargeExpressModel item in dataSource)
                                {
                                    item.PortId = PortId[0];
                                }
                            }
                            // The same single-distinct-value rule sets SalerId from the customers'
                            // salesperson.
                            var SaleerId = dataSource3.Select(item => Convert.ToString(item.SaleerId)).Distinct().ToList();
                            if (SaleerId != null && SaleerId.Count == 1)
                            {
                                foreach (V_LargeExpressModel item in dataSource)
                                {
                                    item.SalerId = SaleerId[0];
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return dataSource;
        }

    }
}
