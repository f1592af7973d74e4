/*
 * Looks up waybill tracking rows, recipient contact details and sign-for photo URLs from the SQL
 * Server sales tables through Dapper, opening a fresh connection per call. QueryTrackByLatest
 * turns a comma-separated keyword string into a list with SplitKeywords, resolves matching waybill
 * or container ids limited to records created within 186 days, then runs a second query for
 * display rows. QueryRecipientInfo resolves one waybill from a number and only returns its
 * recipient when the caller's four-digit phone suffix matches. GetWaybillSignImage reads one
 * waybill and joins its sign-for file URLs.
 */
using System;
using System.ComponentModel.Design;
using System.Runtime.Remoting;
using System.Collections.Generic;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using log4net;
using Dapper;
using System.Transactions;
using Newtonsoft.Json.Serialization;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {

        /// <summary>
        /// Shared log4net logger fetched by the name "logger"; static readonly, so every call on
        /// this partial class uses the same instance.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public static List<V_SupportTrackModel> QueryTrackByLatest(V_SupportTrackModel v_SupportTrackModel, UserSession userSession = null)
        {
            //根据接受的跟踪类型获取匹配的数据
            var lstTrackList = new List<V_SupportTrackModel>();
            try
            {
                // Keywords are passed as a list parameter, so Dapper expands each "in @Keywords"
                // into one parameter per keyword instead of splicing text into the SQL.
                var keywords = SplitKeywords(v_SupportTrackModel.TrackKeywords);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Default match across six columns; when a waybill has FCOMBINENO set, that
                    // value replaces FID, so merged waybills resolve to their combined id. This
                    // result is kept only if SearchType matches none of the branches below.
                    var sql = $@"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else FID end as FID from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=186  and (FNUMBER in @Keywords or FCUSTNUMER in @Keywords or  FTRACKNO in @Keywords or FMARKS in @Keywords or FTel in @Keywords  OR FDELIVERYEXPRESSNO in @Keywords  )";
                    var lstWaybillId = conn.Query<string>(sql, new { Keywords = keywords }).ToList();

                    // Each SearchType branch below replaces lstWaybillId entirely and searches a
                    // narrower column set, returning plain FID without the FCOMBINENO
                    // substitution.
                    if (v_SupportTrackModel.SearchType == (int)TrackType.运单号)
                    {
                        sql = $"select FID  from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=186   and (FMARKS in @Keywords or FNUMBER in @Keywords or FTRACKNO in @Keywords   ) ";
                        // Two LoginCompany values also match FDELIVERYEXPRESSNO; userSession may
                        // be null, in which case the narrower query stays.
                        if (userSession?.LoginCompany == "WQ" || userSession?.LoginCompany == "泛亚")
                        {
                            sql = $"select FID  from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=186   and (FMARKS in @Keywords or FNUMBER in @Keywords or FTRACKNO in @Keywords OR FDELIVERYEXPRESSNO in @Keywords ) ";

                        }
                        lstWaybillId = conn.Query<string>(sql, new { Keywords = keywords }).ToList();
                    }
                    if (v_SupportTrackModel.SearchType == (int)TrackType.快递单号)
                    {
                        // The union covers express numbers held either on linked
                        // T_SAL_DELIVERYEXPRESS rows through T_SAL_WAYBILL_E or directly on the
                        // waybill's FDELIVERYEXPRESSNO; union also removes duplicate ids.
                        sql = $@"select FID  from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=186  and FID in (
                            select FWAYBILLID from T_SAL_WAYBILL_E a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID        where b.FEXPRESSNO in @Keywords 
                            union  --这里为了匹配运单详情里面的快递单号
                            select FID AS  FWAYBILLID
                                from T_SAL_WAYBILL a   
                                where a.FDELIVERYEXPRESSNO in @Keywords
                            )
                        ";
                        lstWaybillId = conn.Query<string>(sql, new { Keywords = keywords }).ToList();
                    }
                    if (v_SupportTrackModel.SearchType == (int)TrackType.收件人电话)
                    {
                        sql = $"select FID  from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=186   and FTel in @Keywords";
                        lstWaybillId = conn.Query<string>(sql, new { Keywords = keywords }).ToList();
                    }
                    if (v_SupportTrackModel.SearchType == (int)TrackType.货柜单号)
                    {
                        // Container search is restricted to containers whose cabinet type name in
                        // T_BD_SUPPORTINFO contains 整柜; the returned ids are container ids, not
                        // waybill ids.
                        sql = $@"select  a.FID from T_SAL_CONTAINER a
                                              where (a.FINSIDENO in @Keywords   or a.FEXTERNALNO in @Keywords) and DateDiff(dd,a.FCREATEDATE,getdate())<=186
                                              and (select sup.FNAME from T_BD_SUPPORTINFO sup where a.FCABINETTYPE=sup.FID) like '%整柜%' ";
                        // Null or empty ids are dropped so the follow-up query only runs with real
                        // container ids.
                        lstWaybillId = conn.Query<string>(sql, new { Keywords = keywords }).ToList().Where(s => !string.IsNullOrEmpty(s)).ToList();
                        if (lstWaybillId.Count > 0)
                        {
                            // Container rows fill only LoadingDate and InsideNO; Number and Marks
                            // are returned as empty strings to keep the same model shape.
                            sql = $@"select   FLOADINGDATE LoadingDate , '' as Number,FInsideNO as InsideNO, '' as Marks from T_SAL_CONTAINER  
                                                    where  FID in @lstOrder;";
                            lstTrackList = conn.Query<V_SupportTrackModel>(sql, new { lstOrder = lstWaybillId }).ToList();
                        }
                        // Container searches return here and never reach the waybill detail
                        // queries below.
                        return lstTrackList;
                    }

                    // Default detail query: InsideNO is every container inside number for the bill
                    // joined with commas via STUFF/for xml path, and LoadingDate comes from the
                    // container with the highest ContainerId, so each waybill yields at most one
                    // row.
                    sql = $@"select d.LoadingDate, a.Number,e.InsideNO,a.Marks
                    from V_SAL_WayBill a 
                    left join (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                    left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                    from V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id = e.BillId
                    left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                    left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                    left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id                 
                    where a.Id in @lstOrder  order by a.Number desc ";
                    // A specific MethodTypeName adds weight, volume, quantity, channel and
                    // destination columns, plus Thai and English names joined by channel name and
                    // by port name with FSUPPORTINFOTYPEID 3.
                    if (v_SupportTrackModel.MethodTypeName == "Roma")
                    {
                        sql = $@"select d.LoadingDate, a.Number,e.InsideNO,a.Marks,a.Weight,a.VolumeWeight,a.Volume,a.QTY
                    ,a.ShippingChannelName,a.PortName as Destination,a.CustomerNumber,t4.FTHNAME as ThShippingChannelName,t5.FTYPE as ThDestination,t4.FENAME as EnShippingChannelName,t5.FENAME as EnDestination,a.ShippingMethodName ,t6.ChannelName as ChannelSupplierName, a.TrackNo  as TrackNo
                    from V_SAL_WayBill a 
                    left join (select t3.BillId, max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from V_SAL_ContrainerEntry t1
                    left join V_SAL_Container t2 on t1.ContainerId = t2.Id where t1.BillId = t3.BillId for xml path('')),1,1,'') as InsideNO
                    from V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id = e.BillId
                    left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                    left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                    left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id
                     left join T_BD_SHIPPINGCHANNELENTRY t4 on t4.FNAME = a.ShippingChannelName 
                     left join T_BD_SUPPORTINFO t5 on t5.FNAME = a.PortName AND t5.FSUPPORTINFOTYPEID=3
                     left join V_BD_Channel_supplier t6 on a.ChannelSupplierId=t6.Id
                    where a.Id in @lstOrder  order by a.Number desc ";
                    }
                    else if (userSession?.LoginCompany == "威达")
                    {
                        // For this LoginCompany the container entries are not grouped, so a
                        // waybill loaded into two containers yields two rows, each with its own
                        // InsideNO and LoadingDate.
                        sql = $@"select d.LoadingDate, a.Number,e.InsideNO,a.Marks
                    from V_SAL_WayBill a 
                    left join (select t3.BillId, ContainerId ,t3.InsideNO 
                    from V_SAL_ContrainerEntry t3  ) e on a.Id = e.BillId
                    left join(select Id, EstimatedArrivalDate,LoadingDate from  V_SAL_Container) d on d.id = e.ContainerId
                    left join (select count(FEXPRESSID) as ExpressBill,FWAYBILLID as BillId,sum(b.FPCS) as ExpressQTY from T_SAL_WayBill_E a 
                    left join T_SAL_DeliveryExpress b  on a.FEXPRESSID=b.FId group by FWAYBILLID) f on f.BillId=a.Id                
                    where a.Id in @lstOrder  order by a.Number desc ";
                    }
                    // Runs whichever detail SQL was chosen last against the ids from the first
                    // phase; results are ordered by waybill number descending.
                    lstTrackList = conn.Query<V_SupportTrackModel>(sql, new { lstOrder = lstWaybillId }).ToList();
                }
            }
            catch (Exception e)
            {

                throw e;
            }
            return lstTrackList;
        }

        /// <summary>
        /// Normalises each comma-separated item by trimming, dropping an N prefix and unquoting.
        /// Example: " N'AB''C' " trims to "N'AB''C'", loses the N to "'AB''C'", loses the outer
        /// quotes to "AB''C", and has doubled quotes collapsed to "AB'C".
        /// </summary>
        private static List<string> SplitKeywords(string trackKeywords)
        {
            var keywords = new List<string>();
            // Null or empty input gives an empty list rather than a list with one blank keyword.
            if (string.IsNullOrEmpty(trackKeywords))
            {
                return keywords;
            }
            foreach (var item in trackKeywords.Split(','))
            {
                var keyword = item.Trim();
                if (keyword.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the leading N is removed; a value like "N'X" without a closing quote
                    // stays as "'X" because the unquoting step below needs quotes at both ends.
                    keyword = keyword.Substring(1);
                }
                if (keyword.Length >= 2 && keyword.StartsWith("'") && keyword.EndsWith("'"))
                {
                    keyword = keyword.Substring(1, keyword.Length - 2).Replace("''", "'");
                }
                // Empty items (from ",,") and duplicates are kept as they are.
                keywords.Add(keyword);
            }
            return keywords;
        }

        /// <summary>
        /// Requires both a waybill number and the last four phone digits, and throws with a message
        /// when either is missing or the digits do not match the stored phone.
        /// </summary>
        public static RecipientInfo QueryRecipientInfo(RecipientInfo recipientInfo)
        {
            var model = new RecipientInfo();
            try
            {
                if (string.IsNullOrEmpty(recipientInfo.Number))
                {
                    throw new Exception("请传入运单号");
                }

                if (string.IsNullOrEmpty(recipientInfo.Tel))
                {
                    throw new Exception("请传入手机号后四位");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //根据Number查询OrderId
                    string billSql = $"select case when isnull(FCOMBINENO,'')<>'' then  FCOMBINENO else FID end as FID from T_SAL_WAYBILL where  DateDiff(dd,FCREATEDATE,getdate())<=186 and (FNUMBER in (@Number) or FCUSTNUMER in (@Number) or  FTRACKNO in (@Number) or FMARKS in (@Number) or FTel in(@Number)  )";

                    // Number is checked against number, customer number, tracking number, marks
                    // and phone; QueryFirstOrDefault takes the first row without an order by, and
                    // yields null when nothing was created in the last 186 days.
                    string billId = conn.QueryFirstOrDefault<string>(billSql, new { Number = recipientInfo.Number });

                    //根据OrderId查询收件人信息
                    string sql = $@"
                            Select FAddress as Address ,FTEL as Tel ,FConsignees as Name
                            From T_SAL_WAYBILL
                            Where FID = @Id
                    ";


                    // A null billId matches no FID, so model becomes null here.
                    model = conn.QueryFirstOrDefault<RecipientInfo>(sql, new { Id = billId });

                    // Takes the last four characters of the stored phone, e.g. "13812345678" gives
                    // "5678"; a phone shorter than four characters is compared whole, and a
                    // missing model or phone gives "".
                    string tel = string.IsNullOrEmpty(model?.Tel) || model.Tel.Length<4?model?.Tel??"": model.Tel.Substring(model.Tel.Length - 4);

                    // Plain ordinal string comparison, so a null model always fails here because
                    // recipientInfo.Tel was already checked to be non-empty.
                    if (recipientInfo.Tel!=tel)
                    {
                        throw new Exception("输入的后四位不正确");
                    }
                }


            }
            catch (Exception e)
            {
                throw e;
            }
            return model;
        }

        //查询签收照片url
        public static WaybillPhotoModel GetWaybillSignImage(WaybillPhotoModel model, UserSession userSession)
        {
            var result = new WaybillPhotoModel();
            try
            {
                // WaybillId is nullable; null, zero and negative values are all rejected before
                // any database call.
                if (model.WaybillId == null || model.WaybillId <= 0)
                {
                    throw new Exception("请传入运单id");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // fileUrl joins the URLs of T_BD_FILE rows typed SignFor for this waybill with
                    // commas; with no such files the column is null.
                    string sql = @"select FID AS WaybillId ,
                               stuff((select ',' + tb1.FILEURL from T_BD_FILE TB1 WHERE wb.FID = TB1.TABLEDATAID and TB1.TYPE = 'SignFor' and TB1.FORTABLE = 'T_SAL_WAYBILL' for xml path('')), 1, 1, '') fileUrl
                        from T_SAL_WAYBILL wb
                        where wb.FID = @WayBillId ";

                    // Returns null when no waybill has this id, replacing the empty model created
                    // above.
                    result = conn.QueryFirstOrDefault<WaybillPhotoModel>(sql, new { WayBillId = model.WaybillId });

                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

    }
}
