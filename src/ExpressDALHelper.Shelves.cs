/*
 * Finds and assigns warehouse shelf locations for express parcels with Dapper queries against SQL
 * Server. PutOnShelf validates the parcels and the shelf, writes the shelf onto the parcel rows,
 * and logs one operation per parcel. The query methods suggest a shelf from a customer's past
 * shelves, from free shelves, or through the default support-info rule. QueryShelfNO and
 * QueryShelfNOByCustomer both call QueryShelfNOByCustomerId when no shelf is on record. Each
 * public method opens its own connection, except CheckShelfNO, which can reuse a caller's
 * connection.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using System.Data;
namespace MIROVIA.Services.LY.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// log4net logger keyed to the declaring type; in these methods only PutOnShelf writes to
        /// it, logging the incoming model as JSON.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Throws when the shelf number has no row in T_BD_SHELF, unless the session's company is
        /// exempt. A supplied connection is used and left open; when null, a private connection is
        /// created and disposed here, and the caller's variable is untouched.
        /// </summary>
        public static void CheckShelfNO(string ShelfNO,SqlConnection oDapper, UserSession userSession)
        {


            // The exemption test below is a substring search on this comma-joined string, not a
            // per-name comparison; it holds nine names.
            string shelfCheckExemptCompanies = "银合,ENT,蓝翼,鑫宏,大管家,飞鸟,威达,Exteam,鑫成";
            string cmdShelfNO = "";
            if (!shelfCheckExemptCompanies.Contains(userSession.LoginCompany))
            {
                string sqlShelfNO = string.Format("select FLOCATION from T_BD_SHELF where FLOCATION=@ShelfNo");
                // FirstOrDefault yields null when no shelf matches, which the whitespace test
                // below turns into the exception.
                if (oDapper != null)
                    cmdShelfNO = oDapper.Query<string>(sqlShelfNO, new { ShelfNo = ShelfNO }).FirstOrDefault();
                else
                    using (oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        cmdShelfNO = oDapper.Query<string>(sqlShelfNO, new { ShelfNo = ShelfNO }).FirstOrDefault();
                    }
                if (string.IsNullOrWhiteSpace(cmdShelfNO))
                {
                    throw new Exception(string.Format("货架号：{0}不存在，请核查", ShelfNO));
                }
            }
          
        }
        /// <summary>
        /// Puts every express number in the model onto one shelf. Order: reject empty input, check
        /// that every number has the in-stock or cancelled status, check the shelf for non-exempt
        /// companies, update the rows, then write the logs. It returns true when the update touched
        /// at least one row.
        /// </summary>
        public static bool PutOnShelf(UserSession userSession, OnShelfModel onShelfModel)
        {
            logger.Info(StringUtils.JsonToString(onShelfModel));
            bool isSuccess = false;

            try
            {

                // A blank shelf or an empty or null collection fails before any connection is
                // opened.
                if (string.IsNullOrWhiteSpace(onShelfModel.ShelfNO) || onShelfModel.ExpressCollection == null
                    || onShelfModel.ExpressCollection.Count == 0)
                {
                    throw new Exception("上架操作，货架号和快递单号不允许为空，请核查！");
                }
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select FEXPRESSNO as ExpressNO,FID as Id,FCUSTOMERID as CustomerID 
                                                         ,Fremarks as Remarks   from T_SAL_DELIVERYEXPRESS
                                                                where FEXPRESSNO in @ExpressNO and FSTATUS in (@InStock, @Cancelled)");
                    // Numbers are upper-cased and de-duplicated for the status check; for example
                    // "ab1", "AB1" and "cd2" become "AB1" and "CD2".
                    List<string> expressNO = onShelfModel.ExpressCollection.Select(i => (i.ExpressNO?.ToUpper())).Distinct().ToList();
                    List<ExpressModel> queryExpress = oDapper.Query<ExpressModel>(
                          sql,
                          new
                          {
                              ExpressNO = expressNO,
                              InStock = ExpressStatus.Instock,
                              Cancelled = WayBillStatus.Cancel
                          }
                          ).ToList();


                    // The returned numbers are normalised the same way so the Except below
                    // compares like with like.
                    List<string> queryExpressNO = queryExpress.Select(i => (i.ExpressNO?.ToUpper())).Distinct().ToList();  //查询出来的总数
                   
                    // Any requested number not returned by the status query is left over; if only
                    // "AB1" came back from the example, "CD2" is named in the exception and
                    // nothing is updated.
                    List<string> resultExpressNo = expressNO.Except(queryExpressNO).ToList(); //比较大小
                    if (resultExpressNo != null && resultExpressNo.Count > 0)
                    {
                        throw new Exception(string.Format("快递单号：{0}包裹状态不是已入库，请核查！已入库状态的包裹才能上架。", string.Join(";", resultExpressNo)));
                    }


                    // The shelf-existence check is repeated inline rather than calling
                    // CheckShelfNO; it uses exact equality against ten company names and reuses
                    // the open connection.
                    if (userSession.LoginCompany != "银合" && userSession.LoginCompany != "ENT" && userSession.LoginCompany != "蓝翼" && userSession.LoginCompany != "威达"
                        && userSession.LoginCompany != "Exteam" && userSession.LoginCompany != "鑫成" && userSession.LoginCompany != "鑫宏" && userSession.LoginCompany != "大管家" && userSession.LoginCompany != "飞鸟" && userSession.LoginCompany != "易时顺")
                    {
                        //还要判断货架号
                        sql = string.Format("select FLOCATION from T_BD_SHELF where FLOCATION=@ShelfNo");
                        string shelfNo = oDapper.Query<string>(sql, new { ShelfNo = onShelfModel.ShelfNO }).FirstOrDefault();
                        if (string.IsNullOrWhiteSpace(shelfNo))
                        {
                            throw new Exception(string.Format("货架号：{0}不存在，请核查", onShelfModel.ShelfNO));
                        }
                    }

                    //先更新状态,入库单已经填写了，所以在入库时就要验证
                    sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSHELFNO=@ShelfNO,FPUTAWAYDATE=getdate(),FPUTAWAYID=@PutawayId
                                                        where FEXPRESSNO in @ExpressNO;");
                    // The update uses the numbers as given, not the upper-cased list, and has no
                    // status filter; the status check above is what limits it. Both user id fields
                    // take the session user.
                    int rows = oDapper.Execute(sql,
                      new
                      {
                          ModifierId = userSession.UserId,
                          ShelfNO = onShelfModel.ShelfNO,
                          PutawayId = userSession.UserId,
                          ExpressNO = onShelfModel.ExpressCollection.Select(i => i.ExpressNO).ToList()
                      });
                    // Rows counts every matching delivery row, so duplicates in the table can push
                    // it above the number of parcels.
                    isSuccess=rows>0? true:false;
                    // One log entry per parcel found by the status query, each written in its own
                    // call over the same connection and carrying the whole request as JSON.
                    foreach (ExpressModel ocm in queryExpress)  //插入操作日志
                    {
                        List<OperationLogModel> operationLogs = new List<OperationLogModel>()
                        {
                            new OperationLogModel
                            {
                                UserId=userSession.UserId,
                                BillId=ocm.Id,
                                TableName=DBTableName.DeliveryExpress,
                                OperateDate=DateTime.Now.ToString(),
                                OperateType="快递上架",
                                Contents=string.Format("快递{0}上架到{1}",ocm.ExpressNO,onShelfModel.ShelfNO),
                                JsonData =JsonConvert.SerializeObject(onShelfModel),
                                Remarks=""
                            }
                        };
                        CommonDALHelper.WriteOperateLog_E(operationLogs, oDapper);
                    }

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }
            return isSuccess;
        }
        /// <summary>
        /// Suggests a shelf for an express number and returns the candidate rows with the chosen
        /// one placed at index 0. The shelf comes first from the customer's own history, then a
        /// free shelf when there is no customer, then QueryShelfNOByCustomerId for known customers.
        /// </summary>
        public static List<WayBillExpressModel> QueryShelfNO(string ExpressNO)
        {
            List<WayBillExpressModel> wayBillExpressModels = new List<WayBillExpressModel>();
            // The blank check runs before the try, so this exception reaches the caller directly.
            if (string.IsNullOrWhiteSpace(ExpressNO))
            {
                throw new Exception("快递单号不可为空");
            }
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //这里取会员回导入遇到的货架
                    string sql = string.Format(@"select  FSHELFNO as ShelfNo,Max(a.FMODIFYDATE) as ModifyDate,a.FCUSTOMERID CustomerId,FEXPRESSNO ExpressNO,b.FNUMBER as CustomerNumber
                                                    from T_SAL_DELIVERYEXPRESS a 
                                                     left join T_BD_Customer b on a.FCUSTOMERID=b.FID
                                                where  (a.FCUSTOMERID in (
                                                                select FCUSTOMERID from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO)  
                                                                and FSHELFNO<>''  --and FSHIPPINGMARKSID>0 
                                                                )  group by a.FSHELFNO,a.FCUSTOMERID,FEXPRESSNO,b.FNUMBER
                                                                order by ModifyDate desc;");
                    // Lists every non-empty shelf used by the customer who owns this express
                    // number, one row per shelf, customer and express number, newest modification
                    // first. Dapper maps the ShelfNo alias onto ShelfNO without regard to case.
                    wayBillExpressModels = oDapper.Query<WayBillExpressModel>(sql, new { ExpressNO = ExpressNO }).ToList();
                    // When the customer has no shelf on record, only the parcel's own row is read.
                    // This fallback is the only way to reach a row with an empty shelf, because
                    // the first query filters those out.
                    if (wayBillExpressModels.Count == 0)
                    {
                        sql = @"select a.FSHELFNO as ShelfNo,a.FMODIFYDATE as ModifyDate,a.FCUSTOMERID CustomerId,a.FEXPRESSNO ExpressNO,b.FNUMBER as CustomerNumber
                                                    from T_SAL_DELIVERYEXPRESS a 
                                                     left join T_BD_Customer b on a.FCUSTOMERID=b.FID
                                                where a.FEXPRESSNO=@ExpressNO;";
                        wayBillExpressModels = oDapper.Query<WayBillExpressModel>(sql, new { ExpressNO = ExpressNO }).ToList();
                    }


                    // Prefers the row for this exact express number that already has a shelf; the
                    // comparison is case-sensitive in C#.
                    WayBillExpressModel wayBillExp = wayBillExpressModels.Where(w => w.ExpressNO == ExpressNO && !string.IsNullOrWhiteSpace(w.ShelfNO)).FirstOrDefault(); //优先选择以前的会员的货架，如果重新搜索了将重新分配
                    // With no preferred row the first row is used; an unknown express number
                    // leaves the list empty, so this index throws.
                    WayBillExpressModel wayBill = wayBillExp ?? wayBillExpressModels[0];
                    if (string.IsNullOrWhiteSpace(wayBill.ShelfNO))
                    {
                        // A parcel with no customer gets the first shelf that no delivery
                        // references, or any shelf in the no-member area, and its customer fields
                        // are reset.
                        if (wayBill.CustomerId == null || wayBill.CustomerId <= 0)  //默认货架就是空地方
                        {

                            // The left join yields one row per delivery on a shelf; a null Shelf
                            // column means no delivery uses that location.
                            sql = $@"select bs.FLOCATION as Location,bs.FAREA as Area,sd.FShelfNo Shelf from  T_BD_SHELF bs left join T_SAL_DELIVERYEXPRESS sd on sd.FShelfNo=bs.FLOCATION
                                            where isnull(sd.FShelfNo,'')='' or bs.FAREA='无会员'";
                            V_ShelfModel shelf = oDapper.Query<V_ShelfModel>(sql).FirstOrDefault();
                              wayBill.ShelfNO = shelf.Location;
                            wayBill.CustomerNumber = "";
                            wayBill.CustomerId = 0;
                            
                        }
                        else
                        {
                            // With a customer, the first row from QueryShelfNOByCustomerId
                            // supplies the shelf; that row can come from the customer-only
                            // fallback query, so ShelfNO may still be empty.
                            long customerId = wayBill.CustomerId.Value;
                            //中转快递时直接的
                            WayBillExpressModel wayBillExpressModel = QueryShelfNOByCustomerId(customerId.ToString()).FirstOrDefault();
                            wayBill.ShelfNO = wayBillExpressModel.ShelfNO;
                        }
                        
                    }
                    // The chosen row overwrites index 0; if it came from a later index, it now
                    // appears twice in the list.
                    wayBillExpressModels[0] = wayBill;
                    //比如在客户名下出库，并没有货架号，所以还是要找客户名下的一个货架
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return wayBillExpressModels;

        }
        /// <summary>
        /// Returns up to 20 distinct shelves holding this customer's parcels that are neither
        /// picked nor shipped, with a parcel count per shelf, most recently modified first. Zero or
        /// negative ids throw before any query.
        /// </summary>
        public static List<WayBillExpressModel> QueryCustomerHistoricalShelfNo(long CustomerId)//客户的历史货架号查询
        {
            List<WayBillExpressModel> wayBillExpressModels = new List<WayBillExpressModel>();
            if (!(CustomerId > 0))
            {
                throw new Exception("客户ID不可为空");
            }
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Grouping by shelf and customer makes ExpressCount the number of that
                    // customer's qualifying parcels on each shelf.
                    string sql = string.Format(@"select top 20 FSHELFNO as ShelfNo,max(a.FMODIFYDATE) as ModifyDate,a.FCUSTOMERID CustomerId,COUNT(FID) ExpressCount
                                                    from T_SAL_DELIVERYEXPRESS a 
                                                where a.FCUSTOMERID= @CustomerId and isnull(a.FSHELFNO,'')<>'' and FSTATUS<>'已拣货' and FSTATUS<>'已出货'
                                                group by FSHELFNO,FCUSTOMERID
                                                order by max(a.FMODIFYDATE) desc;");
                    wayBillExpressModels = oDapper.Query<WayBillExpressModel>(sql,
                        new
                        {
                            CustomerId = CustomerId
                        }).ToList();//因为上架尽量正规化，所以优先从默认货架寻找

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return wayBillExpressModels;

        }
        /// <summary>
        /// Finds the shelves used by every customer who has a parcel with these shipping marks, one
        /// row per shelf and marks value, newest creation first.
        /// </summary>
        public static List<WayBillExpressModel> QueryShelfNOByMarks(string Marks)//客户的历史货架号查询
        {
            List<WayBillExpressModel> wayBillExpressModels = new List<WayBillExpressModel>();
            if (string.IsNullOrWhiteSpace(Marks))
            {
                throw new Exception("唛头不可为空");
            }
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The subquery widens the search from the marks to the customers who own them,
                    // so shelves from their other marks are included too.
                    string sql = string.Format(@"select  FSHELFNO as ShelfNo,a.FMARKS as ShippingMarksNumber,Max(a.FCreateDate) as CreateDate from T_SAL_DELIVERYEXPRESS a 
                                                where  a.FCUSTOMERID in (select FCUSTOMERID from T_SAL_DELIVERYEXPRESS where FMarks=@Marks) 
                                                                and isnull(FSHELFNO,'')<>''   group by a.FSHELFNO,a.FMARKS
                                                                order by CreateDate desc;");
                    wayBillExpressModels = oDapper.Query<WayBillExpressModel>(sql, new { Marks = Marks }).ToList();//因为上架尽量正规化，所以优先从默认货架寻找

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return wayBillExpressModels;

        }
        /// <summary>
        /// Recommends shelves for a customer given by customer number or numeric id. Known
        /// customers get their history through QueryShelfNOByCustomerId. For every company but one,
        /// an empty first shelf is filled from free partitioned shelves, and an unknown customer
        /// gets a placeholder row on a no-member shelf. For that one company the list is cut to one
        /// row and no shelf is filled in.
        /// </summary>
        public static List<WayBillExpressModel> QueryShelfNOByCustomer(string Customer, UserSession userSession)//客户的历史货架号查询
        {
            List<WayBillExpressModel> wayBillExpressModels = new List<WayBillExpressModel>();
            if (string.IsNullOrWhiteSpace(Customer))
            {
                throw new Exception("唛头不可为空");
            }
            try
            {
                string customerId = "";
                List<V_ShelfModel> shelfModels = new List<V_ShelfModel>();
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // The input matches either FNUMBER or FID converted to text, so both
                    // "C001"-style numbers and "123" ids resolve; no match leaves customerId null.
                    string sql = string.Format(@"select FID from T_BD_CUSTOMER where FNUMBER=@Customer or Convert(varchar,FID)=@Customer;");
                    customerId = oDapper.Query<string>(sql, new { Customer = Customer }).FirstOrDefault();
                    //查询区域
                    sql = $@"select bs.FLOCATION as Location,bs.FAREA as Area,sd.FShelfNo Shelf from  T_BD_SHELF bs left join T_SAL_DELIVERYEXPRESS sd on sd.FShelfNo=bs.FLOCATION
                                            where isnull(sd.FShelfNo,'')='' or bs.FAREA='无会员'";
                    // The free-shelf list is loaded before the branches so both fill-in paths
                    // share one query; the connection closes before QueryShelfNOByCustomerId opens
                    // its own.
                    shelfModels = oDapper.Query<V_ShelfModel>(sql).ToList();//因为上架尽量正规化，所以优先从默认货架寻找
                }
                if (!string.IsNullOrWhiteSpace(customerId))
                {

                    wayBillExpressModels = QueryShelfNOByCustomerId(customerId);
                    //上架不要推荐多个货架
                    if (wayBillExpressModels != null && wayBillExpressModels.Count>1 && userSession.LoginCompany=="艺达")
                    {
                        // For that company only the first recommendation is returned.
                        wayBillExpressModels = wayBillExpressModels.Take(1).ToList();
                    }
                }
               
                if (userSession.LoginCompany != "艺达")
                {
                    // A known customer whose top result has no shelf, which happens when
                    // QueryShelfNOByCustomerId fell back to plain customer rows, gets the first
                    // unused shelf outside the no-member area.
                    if (!string.IsNullOrWhiteSpace(customerId) && wayBillExpressModels != null && string.IsNullOrWhiteSpace(wayBillExpressModels[0].ShelfNO)
                        && shelfModels != null && shelfModels.Count > 0)  //默认货架就是6楼的货架上面
                    {
                        //先查找分区货架
                        V_ShelfModel shelfModel = shelfModels.Where(w => w.Area != "无会员" && string.IsNullOrWhiteSpace(w.Shelf)
                        && !string.IsNullOrWhiteSpace(w.Location)).FirstOrDefault();

                        if (shelfModel != null)
                            wayBillExpressModels[0].ShelfNO = shelfModel.Location;

                    }
                    // An unknown customer gets a single row with customer id 0 pointing at a
                    // no-member shelf.
                    if (string.IsNullOrWhiteSpace(customerId)  && shelfModels != null && shelfModels.Count > 0)
                    {
                        V_ShelfModel shelfModel = shelfModels.Where(w => w.Area == "无会员" && string.IsNullOrWhiteSpace(w.Shelf)
                       && !string.IsNullOrWhiteSpace(w.Location)).FirstOrDefault();
                        if (shelfModel == null)
                        {
                            // If every no-member shelf is occupied, any no-member location is
                            // used, because the shelf query returns that area whatever its
                            // occupancy.
                            shelfModel = shelfModels.Where(w => w.Area == "无会员" && !string.IsNullOrWhiteSpace(w.Location)
                          ).FirstOrDefault();
                        }


                        if (shelfModel != null)
                        {
                            // CustomerId 0 and an empty name mark the row as having no customer.
                            WayBillExpressModel wayBillExpressModel = new WayBillExpressModel
                            {
                                CustomerId = 0,
                                CustomerName = "",
                                ShelfNO = shelfModel.Location
                            };
                            wayBillExpressModels.Add(wayBillExpressModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return wayBillExpressModels;

        }
        /// <summary>
        /// Chooses shelves by the default shelving rule from the support-info cache: shelf history
        /// or area recommendation. If neither yields rows, it returns plain customer rows with no
        /// shelf. The id may also be a customer number, since every query matches both.
        /// </summary>
        public static List<WayBillExpressModel> QueryShelfNOByCustomerId(string CustomerId)//客户的历史货架号查询
        {
            List<WayBillExpressModel> wayBillExpressModels = new List<WayBillExpressModel>();
            if (string.IsNullOrWhiteSpace(CustomerId))
            {
                throw new Exception("会员Id不可为空");
            }
            try
            {
               
                // Only the entry with IsDefault "1" decides the rule; with no such entry both rule
                // branches are skipped and only the fallback runs.
                List<SupportInfoModel> ShelfMethod = CommonCache.GetSupportInfoByNumber("KWTJ");
                SupportInfoModel supportInfo = ShelfMethod.Where(i => i.IsDefault == "1").FirstOrDefault();
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string sql = "";

                    //上架方式
                    if (supportInfo != null)
                    {
                        //历史上架规则
                        if (supportInfo.Number == "KWTJ")
                        {
                            //从历史客户查询上过的货架
                            sql = string.Format(@"select  a.ShelfNo,a.CustomerNumber as ShippingMarksNumber,a.CustomerNumber,min(a.CreateDate) as CreateDate,a.CustomerId,a.CompanyId,a.CustomerName from V_SAL_DELIVERYEXPRESS a 
                                                where (convert(varchar(50),a.CUSTOMERID) =@CustomerId or a.CustomerNumber = @CustomerId) and Isnull(a.ShelfNo,'')<>'' and Status<>@Status  
                                                group by a.MARKS,a.CustomerNumber,a.CustomerId,a.CompanyId, a.ShelfNo,a.CustomerName
                                                                order by CreateDate desc ;");
                            // History rule: one row per marks, customer and shelf, excluding
                            // parcels with the finished-packing status, ordered by each group's
                            // earliest creation date, latest first.
                            wayBillExpressModels = oDapper.Query<WayBillExpressModel>(sql,
                                new
                                {
                                    CustomerId = CustomerId,
                                    Status = ExpressStatus.FinishPacking
                                }).ToList();//因为上架尽量正规化，所以优先从默认货架寻找
                        }
                        else if (supportInfo.Number == "KQTJ")//区域推荐
                        {
                            //查询客户的仓储上架区域，推荐上架

                            List<V_WarehouseCapacityModel> warehouseCapacityModels = new List<V_WarehouseCapacityModel>();

                            // Area rule: only the first capacity record is used, and its Name
                            // becomes the area code attached to every customer row.
                            warehouseCapacityModels = BaseDataDALHelper.QueryRecommendWarehouseCapacity(CustomerId);

                            if (warehouseCapacityModels != null && warehouseCapacityModels.Count > 0)
                            {
                                // Rows from this branch carry an area code but no ShelfNO, so
                                // callers that read ShelfNO see it empty.
                                string areaCode = warehouseCapacityModels[0].Name;

                                sql = $@"select @areaCode as areaCode, a.Number as ShippingMarksNumber,a.Id as CustomerId,a.Company as CompanyId,a.Name CustomerName,a.Number as CustomerNumber from V_BD_CUSTOMER a  where  (CONVERT(varchar(50), a.Id) =@CustomerId or a.Number = @CustomerId) 
                                                                order by CreateDate ;";
                                wayBillExpressModels = oDapper.Query<WayBillExpressModel>(sql,
                                       new
                                       {
                                           CustomerId = CustomerId,
                                           areaCode = areaCode
                                       }).ToList();//因为上架尽量正规化，所以优先从默认货架寻找
                            }



                        }

                    }
                    // Reached when no rule applies or the chosen rule found nothing; the rows
                    // carry customer details only, which lets callers tell a known customer from
                    // an unknown one.
                    if (wayBillExpressModels.Count <= 0)
                    {
                        sql = string.Format(@"select a.Number as ShippingMarksNumber,a.Id as CustomerId,a.Company as CompanyId,a.Name CustomerName,a.Number as CustomerNumber from V_BD_CUSTOMER a  where  (CONVERT(varchar(50), a.Id) =@CustomerId or a.Number = @CustomerId) 
                                                                order by CreateDate ;");
                        wayBillExpressModels = oDapper.Query<WayBillExpressModel>(sql,
                                  new
                                  {
                                      CustomerId = CustomerId
                                  }).ToList();//因为上架尽量正规化，所以优先从默认货架寻找
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return wayBillExpressModels;

        }

    }
   
}
