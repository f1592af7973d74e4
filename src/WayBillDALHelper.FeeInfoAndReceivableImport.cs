/*
 * Reads waybill fee rows and imports receivable charges from an uploaded Excel sheet. The query
 * joins each waybill to its customer, company and fee records, then narrows the result by waybill
 * numbers and fee customer. The import first resolves the upload under the configured import
 * folder and loads the enabled currencies and fee types. It then checks every sheet row against
 * these lookups and against the waybill it names. Only when no row produced a message does it hand
 * the whole batch to BatchModifyReceivableInfo.
 */
using Dapper;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 运单相关数据库操作类
    /// </summary>
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 获取运单费用信息
        /// </summary>
        /// <param name="waybillFeeInfo"></param>
        /// <param name="customer"></param>
        /// <returns></returns>
        public static List<WayBillFeeInfoModel> QueryWayBillFeeInfo(QueryWaybillFeeInfo waybillFeeInfo, CustomerModel customer)
        {
            var outputInfo = new List<WayBillFeeInfoModel>();
            var condition = "";
            var parameters = new DynamicParameters();
            // The number filter is added only for a non-empty list; Dapper expands the array
            // parameter into one parameter per number inside the IN clause.
            if (waybillFeeInfo.WayBillNumbers != null && waybillFeeInfo.WayBillNumbers.Count > 0)
            {
                condition += " and t1.FNUMBER in @WayBillNumbers ";
                parameters.Add("@WayBillNumbers", waybillFeeInfo.WayBillNumbers.ToArray());
            }
            // This filters on the fee record's customer (t16), not the waybill's customer, and is
            // skipped when Id is zero or negative.
            if (customer != null && customer.Id > 0)
            {
                condition += $" and t16.FCUSTOMERID={customer.Id} ";
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // Because t16 is left-joined, a waybill with several fee rows yields one result
                // row per fee row. A waybill with no fee row still passes the agent test, since
                // isnull turns the missing type into ''. Id and FeeId both carry the fee row's
                // FID.
                string sql = $@"select t16.FID Id,t1.FNUMBER WayBillNumber,t1.FID as WayBillId
                ,t16.FSST as SST,CONVERT(nvarchar,t16.FSETFREIGHTTIME,20)  SetFreightTime
                ,t16.fPointsAmount PointsAmount,t16.FEXTRALONGFEE EXTRALONGFEE,t16.FSURCHARGE SURCHARGE
                ,t16.FOVERWEIGHTFEE OVERWEIGHTFEE,t1.FDELIVERYEXPRESSCOMPANY DELIVERYEXPRESSCOMPANY,t1.FDELIVERYEXPRESSNO DELIVERYEXPRESSNO
                ,t14.FADDRESS COMPANYADDRESS,t14.FCOMPANYWEBSITE COMPANYWEBSITE, t2.FISSHOWVLOUNM ISSHOWVLOUNM,t1.FNUMBER as Number
                ,t2.FNumber as CustomerNumber,t2.FName as CustomerName,isnull(t1.FREALCUSTOMERID, t1.FCUSTOMERID) as CustomerId
                ,t1.FQTY as QTY,t1.FWEIGHT as Weight,t1.FVOLUME as Volume,t1.FGOODSNAME as GoodsName,t1.FSTATUS as Status,t1.FREMARKS as Remarks
                ,t16.FChargeVolume as ChargeVolume,t1.FTRACKNO as TrackNo
                ,t16.FFREIGHT as Freight,t16.FTAX as Tax,t16.FEXTRASAMOUNT as ExtrasAmount,t16.FDELIVERYCHARGE as DeliveryCharge
                ,t16.FPACKINGCHARGE as PackingCharge,t16.FSPECIALOPERATIONFEE as SpecialOperationFee,t16.FPAYCHARGE as PayCharge
                ,t16.FTOTALAMOUNT as TotalAmount,t1.FCUSTOMERVOLUME as CustomerVolume,t16.FUNITPRICE as UnitPrice,t16.FPREFERENTIALAMOUNT as PreferentialAmount
                ,t1.FPostcode as Postcode, t1.FAddress as Address,t1.FTEL as Tel,t1.FMARKS as Marks,t1.FConsignees as Consignees,t1.FPORTID as PortId 
                ,t1.FPSREMARKS as PsRemarks,t1.FBILLREMARKS as BillRemarks,t1.FCUSTNUMER as CustNumer
                ,t1.FISSEPARATECUSTOMSCLEARANCE as IsSeparateCustomsClearance,t16.FCUSTOMSCLEARANCEFEE as CustomsClearanceFee
                ,t1.FSHIPMENTID as ShipmentId,t16.FINSURANCECOST as InsuranceCost,t1.FORDERID OrderId
                ,t16.FFUMIGATIONCOST as FumigationCost,t1.FSHIPMENTPORTID as ShipmentPortId,FCLEARANCEWAY as ClearanceWay,FCABINETTYPE as CabinetType
                ,FISFUMIGATION as IsFumigation,FISINSURANCE as IsInsurance,t16.FCOMPANYID as CompanyId,t14.FCOMPANYNAME as CompanyName
                ,isnull(t16.FCUSTOMERTYPE,'customer') AS CustomerType,t16.FID as FeeId,t16.FCOMPANYID as FeeCompanyId,t18.FCOMPANYNAME as FeeCompanyName
                ,t17.FNumber as FeeCustomerNumber,t17.FNAME as FeeCustomerName,t16.FCUSTOMERID as FeeCustomerId
                ,t1.FACTUALDECLAREDVALUE as ActualDeclaredValue,t1.FTOTALDECLAREDVALUE as TotalDeclaredValue
                ,t16.FACTUALPAYMENT ActualPayment,t16.FCOUPON as Coupon,t2.FEMAIL as Email
                ,CONVERT(nvarchar,t16.FCREATEDATE,20) FeeCreateDate,t16.FVOLUMEWEIGHT VolumeWeight
                from T_SAL_WAYBILL t1
                left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FId
                left join T_BD_COMPANY t14 on t1.FCOMPANYID=t14.FID
                left join T_SAL_WAYBILL_FEE t16 on t1.FID=t16.FWAYBILLID
                left join T_BD_CUSTOMER t17 on t16.FCUSTOMERID=t17.FId
                left join T_BD_COMPANY t18 on t16.FCOMPANYID=t18.FID
                where isnull(t16.FCUSTOMERTYPE,'')<>'agent' {condition} ";
                // Dapper maps each column alias onto the WayBillFeeInfoModel property of the same
                // name.
                outputInfo = conn.Query<WayBillFeeInfoModel>(sql, parameters).ToList();
            }
            return outputInfo;
        }

        /// <summary>
        /// 【应收信息】导入应收
        /// </summary>
        /// <returns></returns>
        public static bool ImportReceivableInfo(ImportWayBillModel importWayBill, UserSession userSession)
        {
            // Every imported receivable gets this fixed rate of 1, whatever its currency.
            var exchangeRate = 1;
            var success = false;
            try
            {
                if (string.IsNullOrWhiteSpace(importWayBill.FilePath))
                {
                    throw new Exception("文件路径不能为空!");
                }
                var importFolder = ConfigHelper.GetConfigValue(ConfigKey.ImportFilePath);
                // The relative path is appended to the configured folder as-is, so the containment
                // check below must accept it before the file is opened.
                var filePath = $"{importFolder}{importWayBill.FilePath}";
                if (!IsPathInsideImportFolder(importFolder, filePath) || !File.Exists(filePath))
                {
                    throw new Exception("找不到上传文件!");
                }
                DataTable dt = new DataTable();
                // The sheet's header row is expected to supply the Chinese column names indexed
                // below, including the optional remark and date columns.
                ExcelHeper.ReadExcelFile(filePath, ref dt);
                if (dt == null || dt.Rows.Count == 0) 
                    throw new Exception("文件内容为空!");

                var replenishBill = new BatchReceivables();
                replenishBill.Receivables = new List<ReceivableData>();
                var receivable = (ReceivableData)null;
                var validInfo = new List<string>();
                // Only currencies and fee types whose ForbidStatus is "0" can be matched; an empty
                // list for either aborts the import before any row is read.
                var currency = CommonDALHelper.QueryCurrency(new CurrencyModel
                {
                    ForbidStatus = "0"
                });
                if (currency == null || currency.Count == 0)
                {
                    throw new Exception("没有有效的币别");
                }
                var supInfo = new SupportInfoModel();
                supInfo.SupporInfoTypeNumber = "YDFYLX";
                supInfo.ForbidStatus = "0";
                var supInfoList = CommonDALHelper.QuerySupportInfo(supInfo);
                if (supInfoList == null || supInfoList.Count == 0)
                {
                    throw new Exception("没有有效的费用类型");
                }
                // These are the required columns; a row missing any of them adds one message per
                // blank cell.
                var notnullheaderName = new List<string> { "收货单号", "费用类型", "单价", "计费数量", "应收币别" };
                foreach (DataRow dr in dt.Rows)
                {
                    if (string.IsNullOrEmpty(StringHelper.ToStr(dr["收货单号"], "")))
                    {
                        validInfo.Add("收货单号不能为空");
                        continue;
                    }
                    for (int j = 0; j < notnullheaderName.Count; j++)
                    {
                        if (string.IsNullOrWhiteSpace(StringHelper.ToStr(dr[notnullheaderName[j]], "")))
                        {
                            validInfo.Add($"收货单号[{StringHelper.ToStr(dr["收货单号"], "")}]的[{notnullheaderName[j]}]不能为空");
                        }
                    }
                    // validInfo is shared by all rows, so once any row has produced a message,
                    // every later row stops here without lookups. The import is then rejected at
                    // the end.
                    if (validInfo.Count > 0)
                    {
                        continue;
                    }
                    receivable = new ReceivableData();
                    // The waybill is looked up with the caller's session, and a null result is
                    // reported as a nonexistent number.
                    var waybillDetail = QueryWayBillDetailByNumber(StringHelper.ToStr(dr["收货单号"], ""), userSession);
                    if (waybillDetail == null)
                    {
                        validInfo.Add($"收货单号[{StringHelper.ToStr(dr["收货单号"], "")}]不存在");
                        continue;
                    }
                    receivable.WayBillId = waybillDetail.Id;
                    // A currency cell matches either the name or the symbol, ignoring case; if
                    // several match, the first in the loaded list is used.
                    var currencyOne = currency.Where(r => r.Name.Equals(StringHelper.ToStr(dr["应收币别"], ""), StringComparison.OrdinalIgnoreCase) || r.SysMBOL.Equals(StringHelper.ToStr(dr["应收币别"], ""), StringComparison.OrdinalIgnoreCase));
                    if (currencyOne.Any())
                    {
                        receivable.CurrencyId = currencyOne.First().Id;
                    }
                    else
                    {
                        // An unknown currency or fee type only records a message. The row is still
                        // added, but the final check throws before anything is saved.
                        validInfo.Add($"收货单号[{StringHelper.ToStr(dr["收货单号"], "")}]的币别{StringHelper.ToStr(dr["应收币别"], "")}不存在");
                    }
                    var supInfoListOne = supInfoList.Where(r => r.Name.Equals(StringHelper.ToStr(dr["费用类型"], ""), StringComparison.OrdinalIgnoreCase));
                    if (supInfoListOne.Any())
                    {
                        receivable.ExpenseTypeId = supInfoListOne.First().Id;
                    }
                    else
                    {
                        validInfo.Add($"收货单号[{StringHelper.ToStr(dr["收货单号"], "")}]的费用类型{StringHelper.ToStr(dr["费用类型"], "")}不存在");
                    }
                    receivable.ExchangeRate = exchangeRate;
                    receivable.Id = 0;
                    // Missing optional cells are not checked here; quantity and price were already
                    // required to be non-blank above.
                    receivable.ChargeQuantity = dr["计费数量"].ToDecimal();
                    receivable.UnitPrice = dr["单价"].ToDecimal();
                    receivable.Remarks = StringHelper.ToStr(dr["备注"], "");
                    // The occurrence date is set only when the cell has text; it is parsed and
                    // then turned back into a string in the current culture's format.
                    if (!string.IsNullOrWhiteSpace(StringHelper.ToStr(dr["发生日期"], "")))
                    {
                        receivable.HappenDate = StringHelper.ToStr(dr["发生日期"], "").ToDate().ToString();
                    }
                    // For example, a quantity of 3 at a unit price of 12.5 gives an amount of
                    // 37.5.
                    receivable.Amount = receivable.ChargeQuantity * receivable.UnitPrice;
                    replenishBill.Receivables.Add(receivable);
                }
                // All messages are joined with commas into one exception, so the batch is saved
                // either whole or not at all.
                if (validInfo.Count > 0)
                {
                    throw new Exception(string.Join(",", validInfo));
                }
                // A non-blank msg from the batch save counts as failure and is raised to the
                // caller.
                var waybillResult = BatchModifyReceivableInfo(replenishBill, userSession);
                if (!string.IsNullOrWhiteSpace(waybillResult.msg))
                {
                    throw new Exception(waybillResult.msg);
                }
                success = true;
            }
            catch (Exception ex)
            {
                // The method therefore either returns true or throws; false is never returned.
                throw ex;
            }
            return success;
        }

        /// <summary>
        /// Checks that filePath, once fully resolved, lies under importFolder. An empty folder
        /// setting falls back to the current directory.
        /// </summary>
        private static bool IsPathInsideImportFolder(string importFolder, string filePath)
        {
            // A single trailing separator is forced onto the root, so a root of C:\imp becomes
            // C:\imp\. That way C:\imp2\a.xls does not count as inside, while C:\imp\a.xls does.
            var root = Path.GetFullPath(string.IsNullOrEmpty(importFolder) ? "." : importFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Resolving the full path collapses ".." segments first. With a root of C:\imp\,
            // "C:\imp\..\x.xls" becomes C:\x.xls and is rejected. The comparison ignores case.
            return Path.GetFullPath(filePath).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
