/*
 * Computes a volume line's volume from its length, width and height, then saves a changed volume
 * line and rolls its totals up to the parent waybill inside one SQL Server transaction.
 * ModifyWayBillVolume checks the ids and dimensions and runs CalculateVolume, which fills null
 * fields and sets Volume on the same model. It then loads the waybill's status, payment status,
 * goods names and customer decimal places, rejects waybills that are shipped or past the allowed
 * payment states, and rounds the volume. It updates the T_SAL_WAYBILL_V row, re-aggregates
 * quantity, weight and volume onto T_SAL_WAYBILL by LoginCompany, and commits. Goods-name refresh,
 * the operation log and the sub-order update run after the commit.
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

namespace MIROVIA.Services.LY.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 前台材积信息更新
        /// </summary>
        /// <param name="wayBillVolumeModel"></param>
        public static WayBillVolumeModel CalculateVolume(WayBillVolumeModel wayBillVolumeModel)
        {
            //计算前
            logger.Info("计算前体积信息：" + StringUtils.JsonToString(wayBillVolumeModel));
            // Null dimensions count as zero but stay local. Weight and UnitWeight are written back
            // to the model, so the saved row never holds null for them.
            decimal length = wayBillVolumeModel.Length ?? decimal.Zero;
            decimal width = wayBillVolumeModel.Width ?? decimal.Zero;
            decimal height = wayBillVolumeModel.Height ?? decimal.Zero;
            wayBillVolumeModel.Weight = wayBillVolumeModel.Weight ?? decimal.Zero;
            wayBillVolumeModel.UnitWeight = wayBillVolumeModel.UnitWeight ?? decimal.Zero;
            // A null, zero or negative quantity becomes 1, so the volume below is never scaled by
            // zero.
            if (wayBillVolumeModel.QTY == null || wayBillVolumeModel.QTY <= 0)
            {
                wayBillVolumeModel.QTY = 1;
            }

            // An empty or "0" IsFullVolume multiplies the single-piece volume by QTY. Any other
            // value gives the whole line's volume once. Example: 50, 40, 30 with QTY 2 gives
            // 0.5*0.4*0.3*2 = 0.12, or 0.06 when IsFullVolume is "1".
            if (string.IsNullOrWhiteSpace(wayBillVolumeModel.IsFullVolume) || (!string.IsNullOrWhiteSpace(wayBillVolumeModel.IsFullVolume) && wayBillVolumeModel.IsFullVolume == "0"))
            {
                //计算体积
                wayBillVolumeModel.Volume = (length / 100) * (width / 100) * (height / 100) * wayBillVolumeModel.QTY;
            }
            else
            {
                wayBillVolumeModel.Volume = (length / 100) * (width / 100) * (height / 100);
            }

            //计算后
            logger.Info("计算后体积信息：" + StringUtils.JsonToString(wayBillVolumeModel));
            // The same instance is returned after being changed in place.
            return wayBillVolumeModel;
        }

        #region 修改运单体积
        /// <summary>
        /// 修改运单体积
        /// </summary>
        /// <param name="wayBillVolumeModel"></param>
        /// <param name="userSession"></param>
        public static bool ModifyWayBillVolume(WayBillVolumeModel wayBillVolumeModel, UserSession userSession
            )
        {
            // Stays false unless every step below succeeds; failures leave by exception instead.
            bool isSuccess = false;
            IDbTransaction transaction = null;
            try
            {
                // Id is the volume line's own key. It is used as @Vid and in the update's key
                // condition.
                if (wayBillVolumeModel == null || wayBillVolumeModel.Id == null || wayBillVolumeModel.Id <= 0)
                {
                    throw new Exception($"传入的参数不可为空 ");
                }
                if (wayBillVolumeModel.WayBillId == null || wayBillVolumeModel.WayBillId <= 0)
                {
                    throw new Exception($"运单号不可为空 ");
                }

                // Reads the nullable dimensions and weight directly, so the caller must supply all
                // four.
                decimal length = wayBillVolumeModel.Length.Value;
                decimal width = wayBillVolumeModel.Width.Value;
                decimal height = wayBillVolumeModel.Height.Value;
                decimal weight = wayBillVolumeModel.Weight.Value;
                bool isExpressNo = false;
                // Any zero dimension is allowed only for the "ETA" login with an express number.
                // Every other case is rejected.
                if (length == decimal.Zero || width == decimal.Zero || height == decimal.Zero)
                {
                    if (userSession.LoginCompany == "ETA" && !string.IsNullOrWhiteSpace(wayBillVolumeModel.ExpressNumber))
                    {
                        // A quantity of 1 is turned into 0 here, and isExpressNo marks the case
                        // for the steps that follow.
                        wayBillVolumeModel.QTY = wayBillVolumeModel.QTY == 1 ? 0 : wayBillVolumeModel.QTY;
                        isExpressNo = true;
                    }
                    else
                    {
                        throw new Exception($"长宽高不能为0");
                    }

                }

                wayBillVolumeModel = CalculateVolume(wayBillVolumeModel);
                if (isExpressNo && wayBillVolumeModel.QTY == 1) wayBillVolumeModel.QTY = 0;
                SearchFormateModel sField = CommonFunctionHelper.GetSearchFormate(wayBillVolumeModel);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //打开连接
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    // The joins come from one query: waybill status, fee payment status, this
                    // volume line's goods names and the customer's decimal-place setting.
                    string sqlStatement = $@"select t1.FStatus as Status,t2.FPAYMENTSTATUS PaymentStatus,t3.GoodsName,t3.GoodsEnName,t4.FDECIMALPLACE DecimalPlace from T_SAL_WAYBILL t1 
                                                left join  T_SAL_WAYBILL_FEE t2 on t2.FWAYBILLID=t1.FId
                                                left join (select FGOODSNAME GoodsName,FGOODSENNAME GoodsEnName,FWAYBILLID from T_SAL_WAYBILL_V where FId=@Vid) t3
                                                on t3.FWAYBILLID=t1.FID
                                                left join T_BD_CUSTOMER t4 on t4.FID=t1.FCUSTOMERID
                                                where t1.FID = @Id  ";
                    var wayBillFeeModel = conn.QueryFirstOrDefault(sqlStatement, new { Id = wayBillVolumeModel.WayBillId, Vid = wayBillVolumeModel.Id }, transaction);
                    string WayBillFeeStatus = wayBillFeeModel.Status;
                    string Payment = wayBillFeeModel.PaymentStatus;
                    string GoodsNameNow = string.IsNullOrWhiteSpace(wayBillFeeModel.GoodsName) ? wayBillVolumeModel.GoodsName : wayBillFeeModel.GoodsName;
                    string GoodsEnNameNow = wayBillFeeModel.GoodsEnName;
                    long? decimalPlace = wayBillFeeModel.DecimalPlace;
                    // An empty status, or a missing waybill row, is treated the same as an already
                    // shipped waybill.
                    if (string.IsNullOrWhiteSpace(WayBillFeeStatus) || WayBillFeeStatus == WayBillStatus.Shipped)
                    {
                        throw new Exception($"运单{wayBillVolumeModel.WayBillId}不存在或运单已出货。");
                    }
                    // One login skips this check. For the others, a non-empty payment status must
                    // be updatedFreight or NoPaid, or the volume is locked.
                    if (userSession.LoginCompany != "好线鹿")
                    {
                        if (!string.IsNullOrWhiteSpace(Payment) && Payment != PaymentStatus.updatedFreight && Payment != PaymentStatus.NoPaid)
                        {
                            throw new Exception($"运单{wayBillVolumeModel.WayBillId}已设置运费不可修改体积。");
                        }
                    }

                    // Three places is the default; the customer's positive FDECIMALPLACE replaces
                    // it. Example: 0.123456 becomes 0.123 by default, or 0.1235 with 4 places.
                    int decimalPlaceNum = 3;
                    if (decimalPlace != null && decimalPlace > 0)
                    {
                        decimalPlaceNum = ToolClass.Transformation.ToInt(decimalPlace);

                    }
                    wayBillVolumeModel.Volume = Math.Round(StringHelper.ToDecimall(wayBillVolumeModel.Volume), decimalPlaceNum);
                    sqlStatement = $@"update T_SAL_WAYBILL_V set {sField.UpdateField}
                                                                where {sField.PKField};";
                    // The model itself supplies the SQL parameters. Result is the number of rows
                    // affected.
                    int result = conn.Execute(sqlStatement, wayBillVolumeModel, transaction);
                    #region 多运单格式四款重量都变
                    if (result > 0)
                    {
                        // Runs only for one login, after a successful update, and only when the
                        // caller sent no English name.
                        if ((userSession.LoginCompany == "八通") && string.IsNullOrWhiteSpace(wayBillVolumeModel.GoodsEnName))
                        {
                            // A new Chinese name makes the stored translation stale, so it is
                            // cleared and translated again.
                            if (!string.IsNullOrWhiteSpace(wayBillVolumeModel.GoodsName) && wayBillVolumeModel.GoodsName != GoodsNameNow)
                            {
                                GoodsNameNow = wayBillVolumeModel.GoodsName;
                                GoodsEnNameNow = "";
                            }
                            if (string.IsNullOrWhiteSpace(GoodsEnNameNow) && !string.IsNullOrWhiteSpace(GoodsNameNow))
                            {
                                // Translates from Simplified Chinese to Vietnamese and stores the
                                // result on this volume line only.
                                GoodsEnNameNow = CommonFunctionDALHelper.Translate(GoodsNameNow, "zh-CHS", "vi");
                                conn.Execute("update T_SAL_WAYBILL_V set FGOODSENNAME=@GoodsEnName where FID=@Id ", new { GoodsEnName = GoodsEnNameNow, Id = wayBillVolumeModel.Id }, transaction);
                            }
                        }

                    }
                    #endregion

                    #region 修改材积信息后更新运单材积

                    // All volume lines of the waybill are summed. For these logins a full-volume
                    // line counts as one piece whatever its FQTY. Example: a full-volume line with
                    // FQTY 3 plus a normal line with FQTY 2 gives 3, not 5. Weight and volume are
                    // rounded to 3 decimals.
                    if (userSession.LoginCompany == "骐盛" || userSession.LoginCompany == "正奇" || userSession.LoginCompany == "迦德利")
                    {
                        conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                        from T_SAL_WAYBILL t1
                                        where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    }
                    else if (userSession.LoginCompany == "好线鹿")
                    {
                        // Sums FQTY plainly and rounds weight and volume to 4 decimals.
                        conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,4), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,4),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);

                    }
                    else
                    {
                        // The express-number case with zero dimensions leaves the waybill totals
                        // untouched.
                        if (!isExpressNo)
                        {
                            //正常更新（中间可能会改变材积按照材积更新计算）
                            conn.Execute(@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                        }

                    }
                    #endregion END

                    // Goods-name refresh, the log and the sub-order update below run after this
                    // commit. They are not undone if one of them fails.
                    transaction.Commit();
                    #region 修改品名変化
                    // Only these logins have the waybill-level goods name rebuilt from its lines.
                    if (userSession.LoginCompany == "闽菲" || userSession.LoginCompany == "华顺国际" || userSession.LoginCompany == "伦凯" || userSession.LoginCompany == "八通" || userSession.LoginCompany == "弘丰马来" || userSession.LoginCompany == "德羽")
                    {
                        UpdateWayBillGoodsName(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    }
                    #endregion

                    // The log stores the final model as JSON, including the rounded volume and the
                    // adjusted quantity.
                    List<OperationLogModel> operationLogModels = new List<OperationLogModel>();
                    operationLogModels.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(wayBillVolumeModel.WayBillId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "运单修改材积信息",
                        Contents = string.Format("运单{0}修改体积重量", wayBillVolumeModel.WayBillId),
                        JsonData = JsonConvert.SerializeObject(wayBillVolumeModel),
                        Remarks = ""
                    });
                    // Receives the same connection and the already committed transaction.
                    CommonDALHelper.WriteOperateLog(operationLogModels, conn, transaction);
                    // Passes the new totals on to the waybill's sub-orders.
                    UpdateSubOrder(Convert.ToInt64(wayBillVolumeModel.WayBillId), userSession);

                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Every validation and database failure reaches the caller as an exception.
                throw ex;
            }
            // Reached only on success, so the value returned is true.
            return isSuccess;

        }
        #endregion
    }
}
