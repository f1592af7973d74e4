/*
 * Creates a consolidated-shipping waybill from an API request. It first checks the parcels, the
 * goods name, the address fields and three codes (goods nature, shipping channel and country), and
 * writes the resolved ids back onto the model. One transaction then inserts the waybill and its
 * image row, each parcel with a link row, and the final waybill number, and AddWaybillFee adds fee
 * rows on the same connection and transaction. After the commit it writes an operation log and a
 * JSON info log. The new id is returned, and the visible number comes back through NumberResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using MIROVIA.Services.LY.Model;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.DAL.ToolClass;
using MIROVIA.Services.LY.Library;
namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// API新增运单
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static long AddWayBillByApi_DGJ(WayBillModelApi wayBillModel, ref string NumberResult, UserSession userSession)
        {
            // Set to the new waybill id once the rows are inserted; every failed check before that
            // throws instead of returning.
            long waybillId = -1;

            //验证快递单号
            if (wayBillModel.ExpressModels == null || !(wayBillModel.ExpressModels.Count > 0)) { throw new Exception("快递不能为空"); }
            if (string.IsNullOrWhiteSpace(wayBillModel.GoodsName)) { throw new Exception("品名不能为空"); }

            //快递单号是否存在
            #region 快递单号是否存在
            var sqlParameters = wayBillModel.ExpressModels.Select((item, index) => new SqlParameter(string.Format("@ExpressNo{0}", index), item.ExpressNO.Trim())).ToArray();
            var parameterNames = string.Join(",", sqlParameters.Select(p => p.ParameterName));
            var sqlCheck = "SELECT FEXPRESSNO FROM T_SAL_DELIVERYEXPRESS WHERE FEXPRESSNO IN (" + parameterNames + ")";
            var dsCheck = SqlHelper.Query(sqlCheck, sqlParameters);
            // Any match rejects the whole request, and the message lists every number found,
            // joined by ", ".
            if (dsCheck.Tables[0].Rows.Count > 0)
            {
                var existingExpressNos = dsCheck.Tables[0].AsEnumerable().Select(row => row["FEXPRESSNO"].ToString()).ToList();
                var expressNosString = string.Join(", ", existingExpressNos);
                throw new Exception("以下快递单号已存在: " + expressNosString);
            }
            #endregion

            //货物类型编码检查
            SupportInfoModel supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber(wayBillModel.GoodsNatureNumber);
            // The goods-nature code must resolve through the support-info cache, and the cached Id
            // replaces any GoodsNatureId sent in.
            if (supportInfo != null)
            {
                wayBillModel.GoodsNatureId = supportInfo.Id;
            }
            else { throw new Exception("未找到货物类型编码为" + wayBillModel.GoodsNatureNumber + "的数据"); }

            //判断运单实体
            if (!(!string.IsNullOrEmpty(wayBillModel.Consignees) && !string.IsNullOrEmpty(wayBillModel.Tel) && !string.IsNullOrEmpty(wayBillModel.State) && !string.IsNullOrEmpty(wayBillModel.City) && !string.IsNullOrEmpty(wayBillModel.Postcode)) || string.IsNullOrEmpty(wayBillModel.Address))
            {
                // Thrown if consignee, phone, state, city, postcode or address is null or empty;
                // Area is optional and is stored as "" when null.
                throw new Exception("地址(联系人、电话、省、市、地址)信息不能为空");
            }

            //通过渠道ID和服务方式
            V_ShippingChannelModel shippingChannelModel = CommonDALHelper.QueryShippingChannel(new V_ShippingChannelModel() { Number = wayBillModel.ShippingChannelNumber }).FirstOrDefault();
            // Takes the first channel matching the number and copies both its channel id and its
            // shipping method id onto the model.
            if (shippingChannelModel != null)
            {
                wayBillModel.ShippingChannelId = shippingChannelModel.Id;
                wayBillModel.ShippingMethodId = shippingChannelModel.ShippingMethodId;
            }
            else { throw new Exception("未找到出货渠道编码为" + wayBillModel.ShippingChannelNumber + "的数据"); }

            //国家ID获取
            supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber(wayBillModel.PortNumber);
            // PortNumber is resolved through the same support-info cache as the goods-nature code.
            if (supportInfo != null)
            {
                wayBillModel.PortId = supportInfo.Id;
            }
            else { throw new Exception("未找到国家二字编码为" + wayBillModel.PortNumber + "的数据"); }






            int resultNum = 0;
            // Every write below shares this one connection, and the operation log is written on it
            // after the commit, outside the transaction.
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                wayBillModel.OrderType = "集运运单";
                wayBillModel.Status = "未到齐";
                // Null money and payment fields become 0 or "0", so the insert always sends a
                // value.
                if (wayBillModel.InsuranceCost == null) wayBillModel.InsuranceCost = 0;
                if (wayBillModel.TotalDeclaredValue == null) wayBillModel.TotalDeclaredValue = 0;
                if (wayBillModel.PaymentMethod == null) wayBillModel.PaymentMethod = "0";
                if (wayBillModel.ActualDeclaredValue == null) wayBillModel.ActualDeclaredValue = 0;
                wayBillModel.GoodsNatureId = wayBillModel.GoodsNatureId == null ? 0 : wayBillModel.GoodsNatureId;

                //根据客户ID获取公司ID
                CustomerModel cusm = new CustomerModel() { Id = wayBillModel.CustomerId };
                // The customer lookup decides the company id and the remarks mark.
                List<V_CustomerModel> res = CustomerDALHelper.QueryCustomer(cusm, null);
                if (res != null && res.Count > 0)
                {
                    // Company is held as a string and parsed here, so a non-numeric value throws
                    // FormatException before any write. Marks is set to the customer number.
                    wayBillModel.CompanyId = int.Parse(res[0].Company);

                    //根据运单客户Id,设置备注标记
                    wayBillModel.Marks = res[0].Number;
                }
                else
                {
                    // An unknown customer falls back to company 1 and leaves Marks as sent, which
                    // is stored as "" when null.
                    wayBillModel.CompanyId = 1;
                }

                // Weight starts at zero and is copied onto each parcel row.
                wayBillModel.Weight = 0;
                if (conn.State == ConnectionState.Closed) conn.Open();
                // If anything throws before the commit, disposing the connection rolls back this
                // transaction, so no partial waybill is kept.
                var tran = conn.BeginTransaction();
                // This id becomes FID of the waybill and FWAYBILLID of the image and link rows.
                var id = getWaybillId();

                // The shipping method and channel supplier are read by subquery from the channel
                // entry table, not taken from the model. The stock is the first warehouse with
                // FFORBIDSTATUS=0, and since there is no ORDER BY, which row that is isn't fixed.
                var sql = "INSERT INTO T_SAL_WayBill (FID,fConsignees,fState,fCity,fArea,fTel,fPortId,fPostcode,fAddress,fShippingChannelId,fRemarks,FSTATUS,FORDERTYPE,FCREATEDATE,FSHIPPINGMETHODID,fGoodsNatureId,FMARKS,fChannelSupplierId,FSTOCKID,FCompanyId,FCUSTOMERID,FTotalDeclaredValue,FPAYMENTMETHOD,FACTUALDECLAREDVALUE,FGOODSNAME,fCustNumer) "
                    + "VALUES (@Id,@Consignees,@State,@City,@Area,@Tel,@PortId,@Postcode,@Address,@ShippingChannelId,@Remarks,@Status,@OrderType,getdate(),(select top 1 FSHIPPINGMETHODID from T_BD_SHIPPINGCHANNELENTRY where fid=@ShippingChannelId),@GoodsNatureId,@Marks,(select top 1 fChannelSupplierId from T_BD_SHIPPINGCHANNELENTRY where fid=@ShippingChannelId),(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0),@CompanyId,@CustomerId,@TotalDeclaredValue,@PaymentMethod,@ActualDeclaredValue,@GoodsName,@CustNumer);";
                // The same batch adds the image row, with PDF sent as "" when null and creator 0.
                sql += "INSERT INTO [dbo].[T_SAL_WAYBILL_I]([FWAYBILLID] ,[FIMAGEURI] ,[FCREATERID] ,[FCREATEDATE] ) VALUES (@Id,@PDF,0,getdate());";
                resultNum = conn.Execute(sql, new
                {
                    Id = id,
                    wayBillModel.Consignees,
                    wayBillModel.State,
                    wayBillModel.City,
                    Area = wayBillModel.Area ?? "",
                    wayBillModel.Tel,
                    wayBillModel.PortId,
                    wayBillModel.Postcode,
                    wayBillModel.Address,
                    wayBillModel.ShippingChannelId,
                    Remarks = wayBillModel.Remarks ?? "",
                    wayBillModel.Status,
                    wayBillModel.OrderType,
                    wayBillModel.GoodsNatureId,
                    Marks = wayBillModel.Marks ?? "",
                    wayBillModel.CompanyId,
                    wayBillModel.CustomerId,
                    wayBillModel.TotalDeclaredValue,
                    wayBillModel.PaymentMethod,
                    wayBillModel.ActualDeclaredValue,
                    wayBillModel.GoodsName,
                    CustNumer = wayBillModel.CustNumer ?? "",
                    PDF = wayBillModel.PDF ?? ""
                }, tran);
                wayBillModel.Id = id;
                // Keeps the plain id as text, so the prefixed number can be built after the
                // parcels are inserted.
                string NumberTmp = wayBillModel.Id.ToString();
                waybillId = wayBillModel.Id.Value;
                // Cleared first, so the caller gets "" if an exception is thrown before the number
                // is assigned.
                NumberResult = "";

                // Each parcel is inserted, its identity is read back with SCOPE_IDENTITY(), and a
                // link row ties it to the waybill.
                foreach (var item in wayBillModel.ExpressModels)
                {
                    string GUIDTemp = "";
                    // A blank GUID_WXW is stored as "".
                    if (!string.IsNullOrWhiteSpace(item.GUID_WXW))
                    {
                        GUIDTemp = item.GUID_WXW;
                    }
                    // Parcels start as awaiting storage and already ordered. The number is stored
                    // trimmed and upper-cased, while the duplicate check used only trimmed values.
                    sql = "INSERT INTO T_SAL_DELIVERYEXPRESS (fExpressNO,FCREATEDATE,FSTORAGEDATE,FSTATUS,FISORDER,FPCS,FQTY,FCOMPANYID,FCUSTOMERID,FWEIGHT,FTYPE,FSTOCKID,FGoodsValue,fGoodsName,订单表GUID) VALUES (@ExpressNO,getdate(),getdate(),'待入库','已下单',@PCS,@QTY,@CompanyId,@CustomerId,@Weight,'一件代发',(select top 1 FID from T_BD_WAREHOUSE where FFORBIDSTATUS=0),@GoodsValue,@GoodsName,@GUID);SELECT SCOPE_IDENTITY();";
                    var expressId = conn.QueryFirstOrDefault<int>(sql, new
                    {
                        ExpressNO = item.ExpressNO.Trim().ToUpper(),
                        item.PCS,
                        item.QTY,
                        wayBillModel.CompanyId,
                        wayBillModel.CustomerId,
                        wayBillModel.Weight,
                        item.GoodsValue,
                        GoodsName = item.GoodsName ?? "",
                        GUID = GUIDTemp
                    }, tran);

                    // Both interpolated values are numeric ids produced above, not request text.
                    sql = $"INSERT INTO T_SAL_WAYBILL_E (FWAYBILLID,FEXPRESSID) VALUES ({wayBillModel.Id},{expressId});";
                    resultNum = conn.Execute(sql, null, tran);
                }


                //更新单号
                sql = "";
                // This login company gets a "DGJ" prefix, so id 12345 becomes FNUMBER "DGJ12345";
                // other companies get "12345". The same value goes out through NumberResult.
                if (userSession.LoginCompany == "大管家")
                {
                    NumberResult = "DGJ" + NumberTmp;
                    sql += " update T_SAL_WayBill set FNUMBER='DGJ" + NumberTmp + "' where fid='" + wayBillModel.Id + "';";
                }
                else { NumberResult = NumberTmp; sql += " update T_SAL_WayBill set FNUMBER='" + NumberTmp + "' where fid='" + wayBillModel.Id + "';"; }
                resultNum = conn.Execute(sql, null, tran);

                //插入运单费用的记录
                bool addWaybillFeeRes = AddWaybillFee(wayBillModel, tran, conn, userSession);

                // The commit comes after the number update and the fee rows, so an exception from
                // any of them leaves nothing committed.
                tran.Commit();

                //插入操作日志
                CommonDALHelper.WriteOperateLog(new OperationLogModel()
                {
                    UserId = wayBillModel.CreaterId,
                    BillId = waybillId,
                    TableName = DBTableName.WAYBILL,
                    OperateDate = DateTime.Now.ToString(),
                    OperateType = OperationLogType.Create,
                    Contents = $"API接收新增运单{wayBillModel.Id}",
                    JsonData = ""
                }, conn, null);

                // Serializes the whole model, including the ids resolved above.
                logger.Info("API接收新增运单"+ JsonConvert.SerializeObject(wayBillModel));
            }
            // Returns the database id; the display number is in NumberResult.
            return waybillId;
        }
    }
}
