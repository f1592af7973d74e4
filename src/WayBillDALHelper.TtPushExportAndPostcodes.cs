/*
 * Reads waybill data from SQL Server with Dapper and sends waybills to an external service over
 * HTTP. QueryExpressDetails fills a waybill model in place with its linked express parcels, each
 * carrying its volume rows and photos, using a connection the caller owns. BatchPushWaybill_TT
 * serializes a batch together with a token, posts it as JSON and maps the reply's code field to
 * success or failure. QueryWayBillExport turns optional filter fields into a WHERE clause, reports
 * the total match count through a ref parameter and returns one page of rows. QueryPostcodeState
 * lists postcode ranges with their state names, narrowed to the ranges containing a given postcode
 * when one is supplied.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Dapper;
using System.Linq;
using MIROVIA.Services.LY.Model;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.DAL;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using NPOI.SS.UserModel;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单数据操作
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 提供查询快递详细信息
        /// </summary>
        /// <param name="oDapper"></param>
        /// <param name="v_WayBill">运单模型</param>
        /// <returns></returns>
        private static V_WayBillModel QueryExpressDetails(SqlConnection oDapper, V_WayBillModel v_WayBill)
        {

            // Works on the connection passed in and neither opens a new one nor disposes it, so
            // the caller controls its lifetime. It issues one query for the express rows linked to
            // the waybill through T_SAL_WAYBILL_E, then two more per express row, so a waybill
            // with 3 parcels costs 1 + 2×3 = 7 round trips. Any exception is caught and logged,
            // and the same model is returned either way.
            try
            {
                List<ExpressModel> expressList = new List<ExpressModel>();
                string strSql = string.Format(@"select t1.FId Id,FEXPRESSNO as ExpressNO ,FGOODSNAME GoodsName,FWEIGHT Weight,FVOLUME as Volume,FQTY QTY,t1.FREMARKS Remarks,
                                                FSTATUS Status,t1.FGOODSNATUREID as GoodsNatureId,t2.FNAME as GoodsNatureName,t2.FNUMBER as GoodsNatureNumber,
                                                FISORDER IsOrder,FGOODSVALUE GoodsValue,Convert(nvarchar,t1.FCREATEDATE,20) as CreateDate,
                                                Convert(nvarchar,t1.FSTORAGEDATE,20) as StorageDate
                                                from  T_SAL_DELIVERYEXPRESS t1 left join T_BD_SUPPORTINFO t2 on t1.FGOODSNATUREID=t2.FID  
                                                where t1.FID in (select FExpressID from T_SAL_WAYBILL_E where FWAYBILLID=@Id) ");
                // The anonymous object's Id property binds to @Id, so the waybill's own Id selects
                // the linking rows.
                expressList = oDapper.Query<ExpressModel>(strSql, new { v_WayBill.Id }).ToList();

                if (expressList != null && expressList.Count > 0)
                {
                    foreach (ExpressModel item in expressList)
                    {
                        strSql = string.Format(@"select a.FLENGTH as Length,a.FWIDTH as Width,a.FHEIGHT as Height,a.FVOLUME as Volume
                                            ,a.FWEIGHT as Weight,a.FQTY as QTY,a.FISFULLVOLUME as IsFullVolume
                                            from T_SAL_DELIVERYEXPRESS_V a  where a.FExpressID = @Id;");
                        // Volume rows replace VolumeCollection only when at least one exists;
                        // otherwise the collection keeps whatever value the model already had.
                        var EVolumeList = oDapper.Query<ExpressVModel>(strSql, new { Id = item.Id }).ToList();
                        if (EVolumeList != null && EVolumeList.Count > 0)
                            item.VolumeCollection = EVolumeList;

                        strSql = string.Format(@"select FEXPRESSNO as ExpressNO ,FIMAGEURI as ImageUri
                                            from T_SAL_DELIVERYEXPRESS_I a  where a.FExpressID = @Id;");
                        // Same rule as the volumes: PhotoCollection is assigned only for a
                        // non-empty result.
                        var EPhotoList = oDapper.Query<ExpressPhotoModel>(strSql, new { Id = item.Id }).ToList();
                        if (EPhotoList != null && EPhotoList.Count > 0)
                        {

                            item.PhotoCollection = EPhotoList;

                        }
                    }
                    // Assigned only after every parcel's sub-queries succeed; if one throws,
                    // control jumps to the catch, this line is skipped and
                    // ExpressDetailsCollection stays as it was, so parcels already processed are
                    // not attached either.
                    v_WayBill.ExpressDetailsCollection = expressList;
                }
                // Logs the whole serialized model, including the attached parcels, volumes and
                // photos.
                logger.Info("TT拉取运单时查询快递信息成功，参数:运单" + StringUtils.JsonToString(v_WayBill));
            }
            catch (Exception e)
            {
                logger.Info("TT拉取运单时查询快递信息报错，参数:" + StringUtils.JsonToString(v_WayBill) + "错误：" + StringUtils.JsonToString(e));
            }
            // The caller receives the same instance it passed in, so a caller that ignores the
            // return value still sees the changes.
            return v_WayBill;
        }

        /// <summary>
        /// The request body is a JSON object with Token and DATAS, where DATAS is the serialized
        /// waybill list. The call waits for CommonFun.HttpPostData to return the reply text, which
        /// is then parsed as a JSON object.
        /// </summary>
        public static HttpResponseModel BatchPushWaybill_TT(List<V_WayBillModel> v_wayBillModels, string Token)
        {
            string Url = "https://waybill-service.example/api/Waybill/ReceiveAddWayBill";//推送运单请求url
            string ContentType = "application/json";//推送参数类型
            var waybillData_TT = new { Token = Token, DATAS = v_wayBillModels };//推送参数
            string modelJson = JsonConvert.SerializeObject(waybillData_TT);
            string result = CommonFun.HttpPostData(Url, modelJson, System.Text.Encoding.UTF8, ContentType);
            JObject jsonParam = JsonConvert.DeserializeObject<JObject>(result);
            HttpResponseModel httpResponseModel = new HttpResponseModel();

            // Success needs a code field that reads as the string "0"; for example {"code":"0"}
            // gives Success, while {"code":"1","msg":"x"} or a reply with no code field gives Fail
            // with msg copied across.
            if (!(string.IsNullOrWhiteSpace(jsonParam.Value<string>("code"))) && jsonParam.Value<string>("code") == "0")
            {
                httpResponseModel.code = HttpResponseCode.Success;

            }
            else
            {
                httpResponseModel.code = HttpResponseCode.Fail;
                // msg stays null when the reply has no msg field.
                httpResponseModel.msg = jsonParam.Value<string>("msg");
            }
            // The raw reply, its re-serialized form and the request list are logged whichever
            // branch ran.
            logger.Error(string.Format("TT返回数据{0},参数：{1}", result + ",解析后" + JsonConvert.SerializeObject(jsonParam), JsonConvert.SerializeObject(v_wayBillModels)));
            return httpResponseModel;
        }

        /// <summary>
        /// Returns one page of export rows and writes the total number of matching rows into
        /// iCount. page is 1-based and limit is the page size; page 0 produces a negative OFFSET,
        /// which SQL Server rejects.
        /// </summary>
        public static List<WayBillExportModel> QueryWayBillExport(WayBillExportModel v_WayBillModel, ref int iCount)
        {
            List<WayBillExportModel> backList = new List<WayBillExportModel>();
            System.Text.StringBuilder sbWhere = new System.Text.StringBuilder();
            // Building DynamicParameters from the model exposes its public properties as
            // parameters, which is how @InsideNO, @CustomerName, @Marks, @OrderState and @PayState
            // get their values without explicit Add calls.
            DynamicParameters parameters = new DynamicParameters(v_WayBillModel);
            if (!(string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO)))
            {
                // Every fragment ends with '&' as a separator marker; the markers are turned into
                // "and" further down. The value is bound as a parameter and wrapped in %
                // wildcards, giving a contains match.
                sbWhere.Append("e.FInsideNO like '%'+@InsideNO+'%' & ");
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.CustomerName))
            {
                sbWhere.Append("t2.FName like '%'+@CustomerName+'%' & ");
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
            {
                // A Marks value matches either the marks column or the waybill number.
                sbWhere.Append("(t1.FMARKS like '%'+@Marks+'%' or t1.FNUMBER like '%'+@Marks+'%') & ");
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
            {
                string[] dates = v_WayBillModel.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                sbWhere.Append(" z.FLoadingDate>=@LoadingDateBeg and  z.FLoadingDate<=@LoadingDateEnd &");
                parameters.Add("LoadingDateBeg", dates[0] + " 00:00:00");
                parameters.Add("LoadingDateEnd", dates[1] + " 23:59:59");
            }

            if (!string.IsNullOrWhiteSpace(v_WayBillModel.OrderDate))
            {
                // Range strings are split on " - "; for "A - B" the bounds become "A 00:00:00" and
                // "B 23:59:59", so the whole end day is included. A value without the separator
                // leaves dates with one element, and dates[1] then throws
                // IndexOutOfRangeException.
                string[] dates = v_WayBillModel.OrderDate.Split(new[] { " - " }, StringSplitOptions.None);
                sbWhere.Append(" t1.FCREATEDATE >= @OrderDateBeg and t1.FCREATEDATE <= @OrderDateEnd &");
                parameters.Add("OrderDateBeg", dates[0] + " 00:00:00");
                parameters.Add("OrderDateEnd", dates[1] + " 23:59:59");
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.PackageDate))
            {
                string[] dates = v_WayBillModel.PackageDate.Split(new[] { " - " }, StringSplitOptions.None);
                sbWhere.Append(" t1.FPACKEDDATE >= @PackageDateBeg and t1.FPACKEDDATE <= @PackageDateEnd &");
                parameters.Add("PackageDateBeg", dates[0] + " 00:00:00");
                parameters.Add("PackageDateEnd", dates[1] + " 23:59:59");
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.OrderState))
            {
                sbWhere.Append(" t1.FSTATUS = @OrderState &");
            }
            if (!string.IsNullOrWhiteSpace(v_WayBillModel.PayState))
            {
                sbWhere.Append(" t16.FPAYMENTSTATUS = @PayState &");
            }
            string strWhere = "";
            if (sbWhere.Length > 0)
            {
                // Splitting on '&' always leaves a trailing piece after the last marker, which is
                // removed. For "x & y & " the split gives "x ", " y " and " "; dropping the last
                // and joining yields "x  and  y ".
                var liWhere = sbWhere.ToString().Split('&').ToList<string>();
                liWhere.RemoveAt(liWhere.Count - 1);
                // Joining with " and " keeps the keyword apart even from fragments without
                // surrounding spaces.
                strWhere = string.Format(string.Join(" and ", liWhere));
            }
            else
            {
                // With no filters the clause is always true, so every waybill matches.
                strWhere = "1=1";
            }
            // A new connection is opened for this call and disposed at the end of the using block.
            using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // All joins are left joins, so a waybill is returned even without fee, customer,
                // channel or statistics rows, and those columns come back null. DeclareName and
                // Dimensions_M use STUFF over FOR XML PATH to join distinct values with commas and
                // drop the leading comma, so rows "A" and "B" give "A,B". QTY_Z counts a
                // full-volume row as 1 and otherwise adds its FQTY, so rows (FQTY 5, not full) and
                // (FQTY 3, full) give 6.
                string strSql = string.Format(@"select t28.FNAME UnpackingMethodName, t1.FLASTSTATUS LASTSTATUS,t1.FShelfNO ShelfNO,t1.FDELIVERYEXPRESSNO DELIVERYEXPRESSNO,t1.FDELIVERYEXPRESSCOMPANY DELIVERYEXPRESSCOMPANY, t26.FNAME PACKAGINGTYPENAME,iif(isnull(t1.FMATERIALQUALITY,'')='', t27.FNAME, t1.FMATERIALQUALITY) MATERIALQUALITYNAME,t6.FBillingMethod BillingMethod,t1.FID as Id,t1.FNUMBER as Number,isnull(t2.FNumber,'') as CustomerNumber,t2.FName as CustomerName,t1.FCUSTOMERID as CustomerId
                    ,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FVOLUME as Volume,  t1.FGOODSNAME as GoodsName
                    ,CONVERT(nvarchar,t1.FSTORAGEDATE,20)as StorageDate,t1.FDEDUCTIONSTATUS DeductionStatus
                    ,t4.FNUMBER as ShippingMethodNumber,t4.FNAME as ShippingMethodName,t1.FSHIPPINGMETHODID as ShippingMethodId,t5.FNAME as GoodsNatureName,t1.FSTATUS as Status,t1.FREMARKS as Remarks
                    ,t1.FGOODSNATUREID as GoodsNatureId,t1.FISCOMBINE as IsCombine,t16.FCOSTFREIGHT as CostFreight
                    ,CONVERT(nvarchar,t1.FCREATEDATE,20) as CreateDate,t16.FChargeVolume as ChargeVolume,t1.FSALERID as SalerId,t8.FName as SalerName
                    ,t1.FSHIPPINGCHANNELID as ShippingChannelId,t6.FNUMBER as ShippingChannelNumber,t6.FNAME as ShippingChannelName
                    ,t16.FWRITEOFFSTATUS as WriteOffStatus,t16.FWRITEOFFAMOUNT as WriteOffAmount,t1.FORDERTYPE AS OrderType
                    ,t16.FFREIGHT as Freight,t16.FTAX as Tax,t16.FEXTRASAMOUNT as ExtrasAmount,t16.FDELIVERYCHARGE as DeliveryCharge
                    ,t16.FPACKINGCHARGE as PackingCharge,t16.FSPECIALOPERATIONFEE as SpecialOperationFee,t16.FPAYCHARGE as PayCharge
                    ,t16.FTOTALAMOUNT as TotalAmount, t1.FCOMBINENO AS CombineNO,t7.FREMARK as ChannelSupplierRemark,t7.FREMARK  as ChannelRemark
                    ,t1.FCHANNELSUPPLIERID as ChannelSupplierId ,CONVERT(nvarchar,t1.FPACKEDDATE,20) as PackedDate,CONVERT(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate
                    ,t1.FCUSTOMERVOLUME as CustomerVolume,t16.FUNITPRICE as UnitPrice,t16.FPREFERENTIALAMOUNT as  PreferentialAmount,t1.FTRACKNO as TrackNo
                    ,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees,t1.FPORTID as PortId 
                    ,t1.FPSREMARKS as PsRemarks,t1.FBILLREMARKS as BillRemarks,t1.FIsExport as IsExport ,t1.FCUSTNUMER as CustNumer
                    ,t1.FISSEPARATECUSTOMSCLEARANCE as IsSeparateCustomsClearance,t1.FGroupId as GroupId,t16.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee
                    ,t1.FSHIPMENTID as ShipmentId,t16.FINSURANCECOST as InsuranceCost,t16.FActualPayment ActualPayment
                    ,t16.FFUMIGATIONCOST as FumigationCost,t1.FSHIPMENTPORTID as ShipmentPortId,FCLEARANCEWAY as ClearanceWay,FCABINETTYPE as CabinetType
                    ,FISFUMIGATION as IsFumigation,FISINSURANCE as IsInsurance,FDESTINATIONPORTID as DestinationPortId
                    ,t10.FNAME AS PortName,t11.FNAME AS DestinationPortName,t12.FNAME AS ShipmentName,t13.FNAME AS ShipmentPortName,FISCOMPLETE as IsComplete
                    ,t1.FCONFIRMVOLUME AS ConfirmVolume ,t1.FCONFIRMWEIGHT AS ConfirmWeight,FISUNPACK as IsUnpack,FPICKERID as PickerId,t15.FNAME as PickerName
                    ,t16.FCOMPANYID as CompanyId,t14.FCOMPANYNAME as CompanyName,t16.FPAYMENTSTATUS AS PaymentStatus,t1.FISCOPY as IsCopy
                    ,isnull(t16.FCUSTOMERTYPE,'customer') AS CustomerType,t16.FID as FeeId,t16.FCOMPANYID as FeeCompanyId,t18.FCOMPANYNAME as FeeCompanyName
                    ,t17.Number as FeeCustomerNumber,t17.Name as FeeCustomerName,t16.FCUSTOMERID as FeeCustomerId
                    ,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,FTOTALDECLAREDVALUE as TotalDeclaredValue,t19.FUEN as UEN,T19.FCOMPANYNAME as UCompanyName
                    ,t20.FNAME as ModifyName, t1.FMODIFIERID as ModifierId, CONVERT(nvarchar,t1.FMODIFYDATE,20) as ModifyDate
                    ,t1.FPAYMENTMETHOD PaymentMethod,t1.FVALUEADDEDSERVICES ValueAddedServices,t1.FEXPRESSBAG ExpressBag,t1.FWOVENBAGS WovenBags,t1.FCARTONS Cartons
                    ,t16.FWRITEOFFDATE as WriteOffDate , CONVERT(nvarchar,t16.FPAYMENTDATE,20) PaymentDate, t1.FState as State, t1.FCity as City, t1.FArea as Area, t1.FCUSTREMARKS as CUSTREMARKS
					 ,t7.FPrintFormatId as PrintFormatId,t22.FNAME as PrintFormatName,e.FInsideNO as InsideNO,isnull(e.FExpressBill,0) as ExpressBill, e.FExpressQTY as ExpressQTY,
                     e.FEstimatedArrivalDate as EstimatedArrivalDate ,case when isnull(t1.FGROUPID,0)=0 then '否' else '是' end as IsGroup,t23.FName PostStationName,isnull(t24.QTY_Z,0) QTY_Z
                    ,t1.FRECEVECOMPANY ReceveCompany,t1.FSTOCKID STOCKID ,t25.FNAME STOCKNAME,isnull(b.FNAME,'') IsPicking,t29.FNUMBER as SupplierCode
                    ,STUFF((
						SELECT DISTINCT ',' + CONVERT(NVARCHAR(MAX), t4.FDECLARENAME)
						FROM T_SAL_WAYBILL_D t4 
						WHERE t4.FWAYBILLID = t1.FID 
							  AND ISNULL(t4.FDECLARENAME, '') <> '' 
						FOR XML PATH(''), TYPE
					).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS DeclareName
                   
					,(SELECT SUM(CAST(t4_inner.FQTY AS NUMERIC))
					 FROM T_SAL_WAYBILL_D t4_inner 
					 WHERE t4_inner.FWAYBILLID = t1.FID 
						   AND ISNULL(t4_inner.FQTY, '') <> '') AS QTYS_D

                    ,(SELECT SUM(t5.FWEIGHT)
					 FROM T_SAL_WAYBILL_V t5 
					 WHERE t5.FWAYBILLID = t1.FID ) AS Weight_M
                    ,(SELECT SUM(t5.FVOLUME)
					 FROM T_SAL_WAYBILL_V t5 
					 WHERE t5.FWAYBILLID = t1.FID ) AS Volume_M
                    
                    ,STUFF((
						SELECT DISTINCT ',' + CONVERT(NVARCHAR(50), t5.FLENGTH) + '*'+ CONVERT(NVARCHAR(50), t5.FWIDTH) + '*'+ CONVERT(NVARCHAR(50), t5.FHEIGHT) 
						FROM T_SAL_WAYBILL_V t5
						WHERE t5.FWAYBILLID = t1.FID 
						FOR XML PATH(''), TYPE
					).value('.', 'NVARCHAR(MAX)'), 1, 1, '') AS Dimensions_M

					 ,(SELECT SUM(CAST(t4_inner.FAMOUNT AS MONEY))
					 FROM T_SAL_WAYBILL_D t4_inner 
					 WHERE t4_inner.FWAYBILLID = t1.FID) AS TotalDeclared

                    ,t35.WeightS_R,t35.VolumeS_R

                    from T_SAL_WAYBILL t1
                    left join T_BD_SUPPORTINFO t4 on t1.FSHIPPINGMETHODID=t4.FID
                    left join T_BD_SHIPPINGCHANNELENTRY t6 on t1.FSHIPPINGCHANNELID=t6.FID
                    left join T_BD_SUPPORTINFO t5 on t1.FGOODSNATUREID=t5.FID
                    left join T_BD_CHANNEL_SUPPLIER t7 on t1.FCHANNELSUPPLIERID=t7.FID  
                    left join T_BD_STAFF t8 on t1.FSALERID=t8.FID
                    left join T_BD_SUPPORTINFO t10 on t1.FPORTID=t10.FID
                    left join T_BD_PORTINFO t11 on t1.FDESTINATIONPORTID=t11.FID
                    left join T_BD_SUPPORTINFO t12 on t1.FSHIPMENTID=t12.FID
                    left join T_BD_PORTINFO t13 on t1.FSHIPMENTPORTID=t13.FID
                    left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                    left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
                    left join T_BD_STAFF t15 on t1.FPICKERID=t15.FID
                    left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
                    left join V_BD_CUSTOMER t17 on t16.FCUSTOMERID=t17.Id
                    left join T_BD_COMPANY t18 on t16.FCOMPANYID=t18.FID
                    left join T_SAL_WAYBILL_Q t19 on t1.FID=t19.FWAYBILLID
                    left join T_BD_STAFF t20 on t1.FMODIFIERID=t20.FID 
                    --left join T_BD_Channel_supplier t21 on t1.FCHANNELSUPPLIERID=t21.FId
					left join T_BD_SUPPORTINFO t22 on t7.FPRINTFORMATID=t22.FID 
					
                    left join T_SAL_WAYBILL_STATISTICS e on t1.FId=e.FWAYBILLID 
	                left join T_SAL_GROUP t23 on t23.FID=t1.FGROUPID
                    left join T_BD_TABLELOCK g on g.FBILLID=t1.FId
                    left join T_BD_Staff b on b.FId=g.FUSERID
                    left join (select SUM(case when isnull(FISFULLVOLUME,0)=0 then isnull(FQTY,0) else 1 end) QTY_Z,FWAYBILLID from T_SAL_WAYBILL_V  group by FWAYBILLID ) t24 on  t24.FWAYBILLID=t1.FID
                    left join  T_BD_WAREHOUSE t25 on t25.fid=t1.fSTOCKID
                    left join T_BD_SUPPORTINFO t26 on t1.FPACKAGINGTYPEID=t26.FID
                    left join T_BD_SUPPORTINFO t27 on t1.FMATERIALQUALITYID=t27.FID
                    left join T_BD_SUPPORTINFO t28 on t1.FUNPACKINGMETHOD=t28.FID
                    left join T_BD_SUPPORTINFO t29 on t7.FSUPPLIERID=t29.FID 
                    left join (select a.FWAYBILLID,SUM(b.FWEIGHT) as WeightS_R,SUM(b.FVOLUME) as VolumeS_R from T_SAL_WAYBILL_E  a left join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID group by FWAYBILLID ) as  t35 on t1.FID = t35.FWAYBILLID
                    where 1=1 and {0} ", strWhere);

                // The count query reuses everything from the first lowercase "from" onward. The
                // subqueries in the select list write FROM in upper case and IndexOf is
                // case-sensitive, so the cut lands on the main from clause; a lowercase "from"
                // added earlier in the select list would cut the query in the wrong place.
                string strSqlCount = string.Format(@"select count(1) as Id " + strSql.Substring(strSql.IndexOf("from")));
                // The count runs before ORDER BY and paging are appended, so iCount is the number
                // of all matching rows, not of the returned page.
                iCount = oDapper.QueryFirstOrDefault<int>(strSqlCount, parameters);
                // OFFSET skips limit × (page − 1) rows; with limit 20 and page 3 it skips 40 and
                // fetches rows 41 to 60 in descending FID order. Both numbers are formatted into
                // the SQL text rather than bound as parameters.
                strSql += string.Format(@"order by t1.FID desc  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ", v_WayBillModel.limit * (v_WayBillModel.page - 1), v_WayBillModel.limit);
                backList = oDapper.Query<WayBillExportModel>(strSql, parameters).ToList();


            }
            return backList;
        }

        /// <summary>
        /// With no PostCode every range is returned; with one, only ranges whose start is at most
        /// and whose end is at least that value, with the comparison following the column types in
        /// T_BD_POSTCODE_STATE.
        /// </summary>
        public static List<PostcodeStateModel> QueryPostcodeState(PostcodeStateModel postcodeStateModel)
        {
            List<PostcodeStateModel> postcodeStateModels = new List<PostcodeStateModel>();
            try
            {
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    string strWhere = " 1=1 ";
                    if (!string.IsNullOrWhiteSpace(postcodeStateModel.PostCode))
                        strWhere += " and bps.FPOSTCODEEND >=@PostCode and bps.FPOSTCODESTART <=@PostCode";

                    string strSql = string.Format(@"select FSTATENAME StateName,FPOSTCODEEND PostcodeEnd,FPOSTCODESTART PostcodeStart from T_BD_POSTCODE_STATE bps
                            where {0}", strWhere);
                    // The PostCode property binds to @PostCode and is passed even when the filter
                    // is absent.
                    postcodeStateModels = oDapper.Query<PostcodeStateModel>(strSql, new { postcodeStateModel.PostCode }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed on to the caller, unlike QueryExpressDetails, which only
                // logs them.
                throw ex;
            }
            return postcodeStateModels;
        }
    }
}
