/*
 * Inserts container rows into T_SAL_CONTAINER and lists them from V_SAL_NewContainer, using Dapper
 * over SqlClient. AddNewContainer turns blank dates into nulls and builds the column and value
 * lists from the model. For one login company it first rejects a lading number that already
 * exists. It then inserts the row, reads back the new identity, replaces the container's loading
 * photos in T_BD_FILE and writes an operation log on the same connection. QueryNewContainer moves
 * special filters out of the model so only plain fields reach GetSearchFormate, builds a where
 * string from range, LIKE, list and session-scope clauses, and changes the caller's model in
 * place.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 新增柜子
        /// </summary>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static bool AddNewContainer(NewContainerModel containerModel, UserSession oUserSession)
        {
            // Stays false unless the insert returns a positive identity; errors are not turned
            // into false but reach the caller.
            bool result = false;
            try
            {
                //兼容SQL新增插入验证
                if (String.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    // Whitespace-only EstimatedArrivalDate, ExpectedDeliveryDate and StartDate are
                    // set to null, so each binds as SQL NULL rather than as a blank string.
                    containerModel.EstimatedArrivalDate = null;
                }
                if (String.IsNullOrWhiteSpace(containerModel.ExpectedDeliveryDate))
                {
                    containerModel.ExpectedDeliveryDate = null;
                }
                if (String.IsNullOrWhiteSpace(containerModel.StartDate))
                {
                    containerModel.StartDate = null;
                }
                // 获取插入内容.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<ContainerModel>(containerModel);
                // A null format result stops the insert before any connection is opened.
                if (searchFormate == null) throw new Exception("插入内容不能为空！");
                // 编辑柜子SQL.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The duplicate lading-number check applies only when the session's
                    // LoginCompany equals this one value; other companies can insert a lading
                    // number that already exists.
                    if (oUserSession.LoginCompany == "jalvera")
                    {

                        #region 到这句校验
                        // A blank LadingNo skips the check entirely.
                        if (!string.IsNullOrWhiteSpace(containerModel.LadingNo))
                        {
                            string sql_1 = @"select 1 from T_SAL_CONTAINER where FLADINGNO = @LadingNo";
                            // QueryFirstOrDefault<int> gives 0 when no row matches and 1 when any
                            // container already has this FLADINGNO. A positive value therefore
                            // means a duplicate, and the thrown message stops the insert.
                            var str = conn.QueryFirstOrDefault<int>(sql_1, new { LadingNo = containerModel.LadingNo });
                            if (str > 0)
                            {
                                throw new Exception("提单号" + containerModel.LadingNo + "已存在！");
                            }
                        }
                        #endregion
                    }       

                    // Only the column and value lists are spliced from the formatter. Dapper fills
                    // the parameters in the value list from containerModel's properties.
                    // SCOPE_IDENTITY in the same batch returns the Id just generated on this
                    // connection.
                    string sql = string.Format(@"insert T_SAL_CONTAINER {0}
                                                                values {1}; select cast(SCOPE_IDENTITY() as int);",
                                                                searchFormate.InsertField,
                                                                searchFormate.InsertValue);

                    // For example, if the new row gets Id 1205, result becomes true. A returned 0
                    // leaves result false, but the photo and log steps below still run with that
                    // Id.
                    int newContainerId = conn.ExecuteScalar<int>(sql, containerModel);
                    int insertResult = newContainerId > 0 ? 1 : 0;
                    result = insertResult > 0 ? true : false;
                    // 更新图片路径
                    var TABLEDATAIDList = new List<object>();
                    // Only the first PhotoCollection entry is read. Each string in its ImageList
                    // becomes one T_BD_FILE row, tied to the new container Id, the
                    // ContainerLoading type and the T_SAL_CONTAINER table name.
                    if (containerModel.PhotoCollection != null && containerModel.PhotoCollection.Count > 0)
                    {
                        TABLEDATAIDList = new List<object>();
                        foreach (var item in containerModel.PhotoCollection[0].ImageList)
                        {
                            var TABLEDATAInfo = new
                            {
                                TABLEDATAID = newContainerId,
                                ImageUri = item,
                                TYPE = WayBillStatus.ContainerLoading,
                                FORTABLE = "T_SAL_CONTAINER",
                            };

                            TABLEDATAIDList.Add(TABLEDATAInfo);
                        }

                        //先删除文件
                        string DelSql = string.Format(@"delete T_BD_FILE where TABLEDATAID=@Number and FORTABLE =@FORTABLE and TYPE = @Type  ;");
                        // Deleting rows with the same Id, table and type before inserting leaves
                        // the stored files equal to the submitted ImageList.
                        conn.Execute(DelSql, new
                        {
                            Number = newContainerId,
                            FORTABLE = "T_SAL_CONTAINER",
                            Type = WayBillStatus.ContainerLoading
                        });

                        string updTableDataIDSql = string.Format(@"insert T_BD_FILE(TABLEDATAID,FILEURL,TYPE,FORTABLE) values(@TABLEDATAID,@ImageUri,@TYPE,@FORTABLE);");
                        // Given a list, Dapper runs the insert once per element and binds each
                        // anonymous object's properties to the same-named parameters. An empty
                        // ImageList inserts nothing after the delete.
                        int result1 = conn.Execute(updTableDataIDSql, TABLEDATAIDList);
                    }

                    //添加操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = containerModel.CreaterId,
                        BillId = newContainerId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "添加柜子",
                        Contents = string.Format("添加柜子{0}", containerModel.InsideNO),
                        JsonData = JsonConvert.SerializeObject(containerModel)
                    }, conn);

                }
            }
            catch (Exception ex)
            {
                // Any failure reaches the caller: a duplicate lading number, the insert, the file
                // rows or the log. No transaction wraps these statements, so rows written before a
                // later failure stay in place.
                throw ex;
            }
            // True only when the insert produced a positive identity.
            return result;
        }
        /// <summary>
        /// 柜列表
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<NewContainerModel> QueryNewContainer(ContainerModel containerModel, UserSession userSession = null)
        {
            List<NewContainerModel> result = new List<NewContainerModel>();
            try
            {
                // queryParams wraps containerModel itself, so the model's property values are read
                // when the query runs. That includes the Keywords value rewritten below. Named
                // parameters added later sit alongside them.
                DynamicParameters queryParams = new DynamicParameters(containerModel);
                string statusList = "";
                // This status value is not stored as such. It expands into a fixed status list,
                // and Status is nulled so it adds no equality condition of its own.
                if (containerModel.Status == "预装柜")
                {
                    statusList = " ,装柜中,未完成";
                    containerModel.Status = null;
                }
                string ReconciliationStatusList = "";
                if (!string.IsNullOrWhiteSpace(containerModel.ReconciliationStatus))
                {
                    ReconciliationStatusList = containerModel.ReconciliationStatus.Trim();
                    containerModel.ReconciliationStatus = null;
                }
                string idList = "";
                if (!string.IsNullOrWhiteSpace(containerModel.Ids))
                {
                    // The Ids string is kept aside for the IN clause built further down.
                    idList = containerModel.Ids.Trim();
                    containerModel.Ids = null;
                }
                // Starting with " 1=1 " lets every later clause begin with " and ", whichever
                // filters are present.
                string searchWhere = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    // Matches containers linked through T_SAL_CONTAINER_W to a waybill whose
                    // FMARKS or FNUMBER equals the trimmed value exactly, not by pattern.
                    searchWhere += " and Id in(select FCONTAINERID from T_SAL_CONTAINER_W a inner join T_SAL_WAYBILL b on a.FWAYBILLID =b.FID where (b.FMARKS =@MarksKey or b.FNUMBER=@MarksKey)) ";
                    queryParams.Add("MarksKey", containerModel.Marks.Trim());
                    containerModel.Marks = null;
                }

                // 获取默认状态.长短柜
                if (!string.IsNullOrWhiteSpace(containerModel.FormNO))
                {
                    // "ZG" keeps rows with IsZG='1' and "SG" keeps IsZG='0'. Any other FormNO adds
                    // nothing here but still reaches GetDefaultProcessStatus.
                    if (containerModel.FormNO == "ZG") //如果查询来源头自柜子列表则查询出带ZG的柜子
                    {
                        searchWhere += string.Format(" and IsZG='1' ");
                    }
                    else if (containerModel.FormNO == "SG")
                    {
                        searchWhere += string.Format(" and IsZG='0' ");
                    }
                }
                if (containerModel.page <= 0) containerModel.page = 1;
                if (containerModel.limit <= 0) containerModel.limit = 999; // 如果不传则查询所有.
                string EstimatedArrivalDate = "";
                if (!string.IsNullOrWhiteSpace(containerModel.EstimatedArrivalDate))
                {
                    // This value and the ones handled below are copied to locals and cleared on
                    // the model, so they no longer reach GetSearchFormate. Only their own clauses
                    // further down filter on them.
                    EstimatedArrivalDate = containerModel.EstimatedArrivalDate.Trim();
                    containerModel.EstimatedArrivalDate = null;
                }
                string StartDate = "";
                if (!string.IsNullOrWhiteSpace(containerModel.StartDate))
                {
                    StartDate = containerModel.StartDate.Trim();
                    containerModel.StartDate = null;
                }
                string productName = "";
                if (!string.IsNullOrWhiteSpace(containerModel.ProductName))
                {
                    productName = containerModel.ProductName.Trim();
                    containerModel.ProductName = null;
                }
                string LoadingDate = "";
                if (!string.IsNullOrWhiteSpace(containerModel.LoadingDate))
                {
                    LoadingDate = containerModel.LoadingDate.Trim();
                    containerModel.LoadingDate = null;
                }
                string CMHC = "";
                if (!string.IsNullOrWhiteSpace(containerModel.CMHC))
                {
                    // CMHC and NewTrack are kept untrimmed, unlike the values above, so
                    // surrounding spaces reach their LIKE patterns.
                    CMHC = containerModel.CMHC;
                    containerModel.CMHC = null;
                }
                string NewTrack = "";
                if (!string.IsNullOrWhiteSpace(containerModel.NewTrack))
                {
                    NewTrack = containerModel.NewTrack;
                    containerModel.NewTrack = null;
                }


                // 获取搜索条件
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<ContainerModel>(containerModel);
                // Appends whatever condition the formatter builds from the fields still set on the
                // model.
                if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                {
                    searchWhere = searchWhere + " and " + searchFormate.QueryField;
                }
                if (!string.IsNullOrWhiteSpace(containerModel.Keywords))
                {
                    // The trimmed keywords are wrapped in % for a contains match.
                    // GetKeywordsSearchCondition receives searchWhere by ref, so it can append the
                    // keyword clause.
                    containerModel.Keywords = string.Format("%{0}%", containerModel.Keywords.Trim());
                    var keyWhereCondition = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryContainer, ref searchWhere);
                }
                if (!string.IsNullOrWhiteSpace(containerModel.BegEndDate))
                {
                    // The range must be written as two values joined by " - " with spaces on both
                    // sides. A value without that separator splits into one element and adds no
                    // filter.
                    string[] dates = containerModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (dates.Length > 1)
                    {
                        // DATEDIFF(dd,CreateDate,@CreateBegDate)<=0 keeps rows created on or after
                        // the begin day. The second test keeps rows on or before the end day, so
                        // both ends are inclusive at day granularity, whatever the time of day.
                        searchWhere += " and DATEDIFF(dd,CreateDate,@CreateBegDate)<=0 and DATEDIFF(dd,CreateDate,@CreateEndDate)>=0 ";
                        queryParams.Add("CreateBegDate", dates[0]);
                        queryParams.Add("CreateEndDate", dates[1]);
                    }
                }
                //新船期
                if (!string.IsNullOrWhiteSpace(NewTrack))
                {
                    // A comma list becomes an OR of prefix matches with numbered parameters. For
                    // example, "A,B" gives (NewTrack LIKE @NewTrackItem0 OR NewTrack LIKE
                    // @NewTrackItem1) with the values "A%" and "B%".
                    var array = NewTrack.Split(',').ToList();
                    StringBuilder whereClause = new StringBuilder();
                    for (int i = 0; i < array.Count; i++)
                    {
                        if (i > 0)
                            whereClause.Append(" OR ");
                        whereClause.Append(" NewTrack LIKE @NewTrackItem" + i + " ");
                        queryParams.Add("NewTrackItem" + i, array[i] + "%");
                    }
                    searchWhere += string.Format(" and ({0}) ", whereClause);
                }
                //预抵日期
                if (!string.IsNullOrWhiteSpace(EstimatedArrivalDate))
                {
                    // Same " - " range format and inclusive day comparison, applied to
                    // EstimatedArrivalDate.
                    string[] dates = EstimatedArrivalDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (dates.Length > 1)
                    {
                        searchWhere += " and DATEDIFF(dd,EstimatedArrivalDate,@ArrivalBegDate)<=0 and DATEDIFF(dd,EstimatedArrivalDate,@ArrivalEndDate)>=0 ";
                        queryParams.Add("ArrivalBegDate", dates[0]);
                        queryParams.Add("ArrivalEndDate", dates[1]);
                    }
                }
                //强提日期
                if (!string.IsNullOrWhiteSpace(StartDate))
                {
                    // Same range handling, applied to StartDate.
                    string[] dates = StartDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (dates.Length > 1)
                    {
                        searchWhere += " and DATEDIFF(dd,StartDate,@StartBegDate)<=0 and DATEDIFF(dd,StartDate,@StartEndDate)>=0 ";
                        queryParams.Add("StartBegDate", dates[0]);
                        queryParams.Add("StartEndDate", dates[1]);
                    }
                }
                //装柜日期
                if (!string.IsNullOrWhiteSpace(LoadingDate))
                {
                    // Same range handling, applied to LoadingDate.
                    string[] dates = LoadingDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    if (dates.Length > 1)
                    {
                        searchWhere += " and DATEDIFF(dd,LoadingDate,@LoadingBegDate)<=0 and DATEDIFF(dd,LoadingDate,@LoadingEndDate)>=0 ";
                        queryParams.Add("LoadingBegDate", dates[0]);
                        queryParams.Add("LoadingEndDate", dates[1]);
                    }
                }
                //查仓位
                if (!string.IsNullOrWhiteSpace(CMHC))
                {
                    // A contains match on CMHC, for example "AB" matching "XABY".
                    searchWhere += " and CMHC like @CMHCKey ";
                    queryParams.Add("CMHCKey", "%" + CMHC + "%");
                }

                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    // Restricts STOCKID to the list held in the session's Stock string, which is
                    // placed into the IN list as text.
                    searchWhere += string.Format(" and STOCKID in ({0}) ", userSession.Stock);
                }

                if (!string.IsNullOrWhiteSpace(statusList))
                {
                    // Commas become quote-comma-quote inside the quotes. " ,装柜中,未完成" therefore
                    // yields Status in (' ','装柜中','未完成'), and the leading blank is an item of its
                    // own.
                    searchWhere += string.Format(" and Status in ('{0}') ", statusList.Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(idList))
                {
                    searchWhere += " and Id in @IdValues ";
                    // Dapper expands an array parameter into an IN list. For example, "3, 7"
                    // becomes the items "3" and "7" after trimming.
                    queryParams.Add("IdValues", idList.Split(',').Select(x => x.Trim()).ToArray());
                }
                if (!string.IsNullOrWhiteSpace(productName))
                {
                    // A contains match on ProductName, using the trimmed value.
                    searchWhere += " and ProductName like @ProductNameKey ";
                    queryParams.Add("ProductNameKey", "%" + productName + "%");
                }
                //新增目的港权限
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCountry))
                {
                    // Limits rows to destination ports whose Ids appear in the session's
                    // AllCountry list.
                    searchWhere += string.Format(" and EndPortId in ({0}) ", userSession.AllCountry);
                }
                // The company restriction is skipped for two login companies, so their users see
                // rows from every company.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && userSession.LoginCompany != "银合"&& userSession.LoginCompany != "飞鸟")
                {
                    searchWhere += string.Format(" and CompanyId in ({0}) ", userSession.AllCompany);
                }
                // Receives searchWhere by ref, so it can append further conditions based on
                // FormNO.
                CommonFunctionDALHelper.GetDefaultProcessStatus(containerModel.FormNO, ref searchWhere);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string querySql = string.Format(@"select Id,ExternalNO,TitleNO,InsideNO,EstimatedArrivalDate,ExpectedDeliveryDate,LoadingDate,Remarks,Status,FinishDate,JobNo
                    ,ForbidStatus,ForbidderName,Forbiddate,ModiferName,ModifyDate,CreaterName,CreateDate,CompanyId,CMHC,StartDate
                    ,DeclaRant,DeclarAmount,ClearancePerson,ClearanceAmount,Deliver,DeliverName,IsDeclarant,ActualDeclarAmount
                    ,IsClearancePerson,ActualClearanceAmount,IsDeliver,ActualDeliveryAmount,CabinetType,CabinetTypeName
                    ,ShippingMethodId,ShippingMethodName,ShippingMethodNumber,NewTrack,BillRemark,ExchangeRate,ProductName
                    ,DeliveryAmount,FromPortId,FromPortName,EndPortId,EndPortName,isnull(Qty,0) as Qty,isnull(Volume,0) as Volume,isnull(Weight,0) as Weight  
                    ,LogisticsId,LogisticsName,STOCKNAME,STOCKID,LadingNo,DestinationPortId,ShipCompanyId,DestinationPortName,DestinationPortNumber
                    ,CustomerQuotation,CustomsBroker,CustomsBrokerId,CustomsClearanceAgentId,CustomsClearanceAgent,ShipCompanyName
                    ,SupplementMaterials,ClosingDate,DomesticCustomsInspection,DomesticCustomsRelease,ShipmentDelay,LatestShippingDate,DepartureDate
                    ,PortCongestion,ArrivedAtPort,ForeignCustomsInspection,ForeignCustomsRelease,DeliveryWarehouseEntryTime,UninstallingCompleted
                    ,EstimateDeliverDate,DeliverDate,ZXD_IsUpload,BGFXD_IsUpload,BGDD_IsUpload,BL_IsUpload,FEYX_IsUpload,QGFXD_IsUpload,Other_IsUpload
                    ,Booking,Trailer
                                                                from V_SAL_NewContainer
                                                                where  {0} order by Id desc ;",
                                                               searchWhere);
                    // Dapper maps the view's columns onto NewContainerModel properties by name.
                    // Rows come back newest Id first.
                    result = conn.Query<NewContainerModel>(querySql, queryParams).ToList();
                }
            }
            catch (Exception ex)
            {
                // Query errors go to the caller instead of returning the empty list.
                throw ex;
            }
            return result;
        }
    }
}
