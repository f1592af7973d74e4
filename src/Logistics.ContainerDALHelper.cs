/*
 * Moves container waybills through warehouse stages in SQL Server through Dapper: unloading scans
 * against a container, entry onto a shelf, going out one piece at a time, signing for with photos,
 * and returning a routed waybill to the entered state. It also exports an Excel list for chosen
 * containers. Each public method opens its own connection, checks the current FSTATUS in
 * T_SAL_CABINETWAYBILL before writing, and throws an Exception with a message when a check fails.
 * Unloading inserts rows into T_SAL_UNLOADINGCABINET whose FCONTAINERID holds the waybill row's
 * FId, and the later stage lookups find waybills only through those rows, so a waybill has to be
 * unloaded before any later step can see it.
 */
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using static Dapper.SqlMapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
namespace MIROVIA.Services.LY.DAL
{
    public partial class ContainerDALHelper
    {
        #region 柜子卸柜

        /// <summary>
        /// Records one unloading scan of a waybill number against a container and returns true once
        /// the transaction commits. When a check fails it throws before the commit, so the
        /// connection's disposal drops every write made so far.
        /// </summary>
        public static bool ContainerUnLoading(CabinetWaybillModel cabinetWaybillModel, UserSession userSession)
        {
            bool blReturnValue = false;
            ContainerLoadingModel containerLoadingModel = new ContainerLoadingModel();
            IDbTransaction trans = null;
            try
            {
                if (cabinetWaybillModel == null || string.IsNullOrWhiteSpace(cabinetWaybillModel.ContainerNo))
                    throw new Exception("柜子不能为空！");

                // strDONO keeps the number as scanned, and strFDONO is the waybill number used to
                // look up T_SAL_CABINETWAYBILL. isSingle marks a scan of one piece of a waybill
                // rather than of the whole waybill.
                string strDONO = "";
                string strFDONO = "";
                bool isSingle = true;//是否是单独一票，单号前缀不带"-"
                if (cabinetWaybillModel == null || string.IsNullOrWhiteSpace(cabinetWaybillModel.DONO))
                    throw new Exception("运单号不能为空！");


                // Worked cases: "ABC123-2" splits into two parts, and "2" is at most four digits,
                // so strFDONO becomes "ABC123" and isSingle stays true. "ABC-XY" and "A-B-1" are
                // each treated as a whole waybill under the full trimmed number, as is any number
                // without a dash.
                if (cabinetWaybillModel.DONO.Contains('-'))
                {
                    //前缀带"-"
                    strDONO = cabinetWaybillModel.DONO;


                    var tempArray = cabinetWaybillModel.DONO.Split(new char[] { '-' });
                    if (tempArray.Length == 2)
                    {
                        var strLastDONO = cabinetWaybillModel.DONO.Split(new char[] { '-' })[1];
                        // The suffix has to be one to four digits. "ABC-12345" has five, so it
                        // falls to the whole-waybill branch.
                        if (strLastDONO.Length <= 4 && Regex.IsMatch(strLastDONO, @"^\d+$"))
                            strFDONO = cabinetWaybillModel.DONO.Split(new char[] { '-' })[0];
                        else
                        {
                            isSingle = false;
                            strFDONO = cabinetWaybillModel.DONO.Trim();
                        }
                    }
                    else
                    {
                        isSingle = false;
                        strFDONO = cabinetWaybillModel.DONO.Trim();
                    }

                }
                else
                {
                    //前缀不带带"-"
                    strDONO = cabinetWaybillModel.DONO;
                    isSingle = false;
                    strFDONO = cabinetWaybillModel.DONO.Trim();
                }

                // The connection is opened here so that the transaction can start on it. Every
                // query below passes trans, so the unloading row and the waybill counters commit
                // together.
                using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (sqlConnection.State == ConnectionState.Closed) sqlConnection.Open();
                    trans = sqlConnection.BeginTransaction();
                    //1、查看运单是否可以进行卸柜
                    var strSql = string.Format($@"select t2.FId Id,t2.FCTN CTN,FDONO DONO from  T_SAL_CABINETWAYBILL t2 
                                                where isnull(t2.FStatus,'')=@Status and FDONO=@DONO and FCONTAINERNO=@ContainerNo ");

                    // Only waybills still in Arrived status for this container match. A waybill
                    // that has already reached Unloaded is not found, and the method ends in the
                    // "不存在或已卸柜" exception.
                    var cabinetModel = sqlConnection.QueryFirstOrDefault<CabinetWaybillModel>(strSql, new { ContainerNo = cabinetWaybillModel.ContainerNo, DONO = strFDONO, Status = ContainerStatus.Arrived }, transaction: trans);

                    string FCONTAINERID = "";

                    if (cabinetModel == null)
                    {

                        // Retry only when the prefix lookup missed and the number was cut down. A
                        // stored waybill number that itself ends in "-digits", for example
                        // "ABC-12", is then still found under the full trimmed number "ABC-12".
                        if (cabinetWaybillModel.DONO.Trim() != strFDONO)
                        {
                            strSql = string.Format($@"select t2.FId Id,t2.FCTN CTN,FDONO DONO from  T_SAL_CABINETWAYBILL t2 
                                                where isnull(t2.FStatus,'')=@Status and FDONO=@DONO and FCONTAINERNO=@ContainerNo ");

                            cabinetModel = sqlConnection.QueryFirstOrDefault<CabinetWaybillModel>(strSql, new { ContainerNo = cabinetWaybillModel.ContainerNo, DONO = cabinetWaybillModel.DONO.Trim(), Status = ContainerStatus.Arrived }, transaction: trans);
                        }

                    }

                    // FCONTAINERID takes the FId of the matched T_SAL_CABINETWAYBILL row, not a
                    // container key. This is why the warehousing, out and sign-for lookups select
                    // waybills where FId is in the FCONTAINERID values.
                    if (cabinetModel != null)
                    {
                        //说明找到了柜子与运单的对应信息，可以进行卸柜
                        FCONTAINERID = cabinetModel.Id.ToString();
                    }



                    if (String.IsNullOrWhiteSpace(FCONTAINERID))
                    {
                        throw new Exception($"运单{strFDONO}不存在或已卸柜");
                    }


                    // unloadingCtn is written to FCTN and totalCTN to FUNLOADINGCTN. A
                    // single-piece scan therefore stores FCTN=1 and FUNLOADINGCTN=1, a fully
                    // unloaded row, which is the shape the FCTN=FUNLOADINGCTN filter below
                    // matches.
                    long unloadingCtn = 1;//卸柜件数
                    long totalCTN = 1;

                    // For a single piece this matches only rows whose count is positive and fully
                    // unloaded (FCTN equals FUNLOADINGCTN), keyed by the full scanned number
                    // strDONO. For a whole waybill it matches a partly unloaded row, keyed by the
                    // stored waybill number.
                    strSql = @"select FId from T_SAL_UNLOADINGCABINET where FCONTAINERID=@ContainerId and FWAYBILLNUMBER=@DONO
                                            and isnull(FCTN,0)>0 and " + (isSingle ? "FCTN=FUNLOADINGCTN" : "FCTN>isnull(FUNLOADINGCTN,0)");

                    //查看运单是否已经全部被卸柜了
                    string strIdByPrevUnloadInfo = sqlConnection.Query<string>(strSql, new { ContainerId = FCONTAINERID, DONO = isSingle ? strDONO : cabinetModel.DONO }, transaction: trans).FirstOrDefault();


                    // Rows affected by the unloading-table write. The waybill counters are
                    // advanced only when it is positive.
                    int nTag = 0;

                    if (!isSingle)
                    {
                        // A whole-waybill scan records the waybill's total piece count on the new
                        // row. For example, CTN 5 gives FCTN=5 with FUNLOADINGCTN=1 after the
                        // first scan.
                        unloadingCtn = Convert.ToInt64(cabinetModel.CTN);
                    }
                    else
                    {
                        // A single piece already recorded as fully unloaded for this waybill row
                        // is refused, so one scan cannot be counted twice.
                        if (!string.IsNullOrWhiteSpace(strIdByPrevUnloadInfo))
                        {
                            throw new Exception($"单号{strDONO}已扫描卸柜");
                        }
                    }


                    // From here on the writes use the waybill number exactly as stored, which can
                    // be the full number found by the fallback lookup rather than the cut prefix.
                    strFDONO = cabinetModel.DONO;

                    // A single-piece scan always adds a new unloading row. A whole-waybill scan
                    // adds a row only when no partly unloaded record was found, and otherwise
                    // increments FUNLOADINGCTN on the existing rows.
                    if (isSingle || ((!isSingle) && string.IsNullOrWhiteSpace(strIdByPrevUnloadInfo)))
                    {
                        //3、修改卸柜表T_SAL_UNLOADINGCABINET进行记录当前柜子运单卸柜信息
                        strSql = @"insert T_SAL_UNLOADINGCABINET(FWAYBILLNUMBER,FCONTAINERID,FCREATERID,FCTN,FUNLOADINGCTN) values
                                                (@DONO,@ContainerId,@CreaterId,@CTN,@UnloadingCTN)";

                        nTag = sqlConnection.Execute(strSql, new { DONO = strFDONO, ContainerId = FCONTAINERID, CreaterId = userSession.UserId, CTN = unloadingCtn, UnloadingCTN = totalCTN }, transaction: trans);
                    }

                    //说明是拆运单扫描卸柜
                    else if (!isSingle && !string.IsNullOrWhiteSpace(strIdByPrevUnloadInfo))
                    {
                        // Advances FUNLOADINGCTN by one on every unloading row of this waybill and
                        // waybill row. With FCTN=5 and FUNLOADINGCTN=2 the next scan makes it 3,
                        // and the row drops out of the FCTN>FUNLOADINGCTN filter once it reaches
                        // 5.
                        strSql = @"update T_SAL_UNLOADINGCABINET set FUNLOADINGCTN=FUNLOADINGCTN+1 where FWAYBILLNUMBER=@DONO and FCONTAINERID=@ContainerId
                                                ";

                        nTag = sqlConnection.Execute(strSql, new { DONO = strFDONO, ContainerId = FCONTAINERID }, transaction: trans);
                    }

                    // Every expression in the SET reads the values from before the update, so the
                    // CASE compares FCTN with the old count plus one. With FCTN=3 and an old
                    // FUNLOADINGCTN of 2, the count becomes 3 and the status becomes Unloaded.
                    // With an old count of 1 the status stays Arrived, and the waybill can still
                    // be found by the next scan.
                    if (nTag > 0)
                    {
                        //4、修改运单表T_SAL_CABINETWAYBILL状态信息(状态调用判断后再修改,不能是类似UPDATE A SET A.Ctn=A.CTN+1 写法 因为可能会点很多次) 并添加卸柜件数
                        strSql = @"update T_SAL_CABINETWAYBILL set FUNLOADINGCTN=isnull(FUNLOADINGCTN,0)+1,
                                    FSTATUS=(case when isnull(FCTN,0)=isnull(FUNLOADINGCTN,0)+1 then @Unloaded else @Arrived end) where FDONO=@DONO and FCONTAINERNO=@ContainerNo ";

                        var iii = sqlConnection.Execute(strSql, new { Unloaded = ContainerStatus.Unloaded, Arrived = ContainerStatus.Arrived, DONO = strFDONO, ContainerNo = cabinetWaybillModel.ContainerNo }, transaction: trans);
                    }
                    // The commit is the only path that keeps the writes. An exception before it
                    // leaves the transaction uncommitted when the connection is disposed.
                    trans.Commit();
                    blReturnValue = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return blReturnValue;
        }

        #endregion

        #region 柜子运单进仓

        /// <summary>
        ///  柜子运单进仓
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="onShelfModel"></param>
        /// <returns></returns>
        public static bool ContainerWaybillWarehousing(UserSession userSession, OnShelfModel onShelfModel)
        {

            var returnValue = false;
            try
            {

                // The batch of numbers must be non-empty before any database work is done.
                if (onShelfModel.lstDONO == null || onShelfModel.lstDONO.Count == 0)
                {
                    throw new Exception("请输入需要进仓的运单号");
                }
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A waybill is found only through an unloading row whose FWAYBILLNUMBER is in
                    // the list. Dapper expands the list parameter into one parameter per number.
                    // Submitted numbers with no match are simply absent from the result.
                    string strSql = $@"select FID as Id ,FSHELFNO as ShelfNO ,FSTATUS as Status,FMarkNO as MarkNo,FDONO as DONO,FContainerNo ContainerNo from T_SAL_CABINETWAYBILL 
                        where FId in (select FCONTAINERID from T_SAL_UNLOADINGCABINET where FWAYBILLNUMBER in @DONO) ;";
                    List<CabinetWaybillModel> currentWaybillList = con.Query<CabinetWaybillModel>(strSql, new { DONO = onShelfModel.lstDONO }).ToList();
                    if (currentWaybillList != null && currentWaybillList.Count > 0)
                    {
                        //说明是找到了
                        //查看运单是否是已卸柜的订单
                        List<string> lstOperateDono = new List<string>();
                        // Every matched waybill must be in Unloaded status. The others are
                        // collected and reported in one message, so a single wrong waybill blocks
                        // the whole batch and nothing is updated.
                        foreach (CabinetWaybillModel cWaybillModel in currentWaybillList)
                        {
                            if (cWaybillModel.Status != ContainerStatus.Unloaded)
                            {
                                //说明不是已卸柜的订单
                                lstOperateDono.Add(cWaybillModel.DONO);

                            }
                        }

                        if (lstOperateDono != null && lstOperateDono.Count > 0)
                            //说明有的不是已卸柜订单
                            throw new Exception($"已卸柜的运单才可以进仓，运单{string.Join(",", lstOperateDono)}不是已卸柜状态");

                    }
                    else
                    {
                        //说明是根本没找到 报异常
                        throw new Exception($"运单{string.Join(",", onShelfModel.lstDONO)}未找到");
                    }



                    var lstIds = currentWaybillList.Select(i => i.Id.GetValueOrDefault()).ToList();

                    // One statement moves all matched rows to EnteredWarehouse on the given shelf
                    // and stamps the check-in date and operator. No transaction is used, so this
                    // update stands even if the log write after it fails.
                    strSql = $@"update T_SAL_CABINETWAYBILL set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSHELFNO=@ShelfNO,FSTATUS=@Status,FCHECKINDATE=getdate(),FCHECKINOPERAERID=@ModifierId
                                                        where FID in @Ids;";

                    int tab = con.Execute(strSql, new { ModifierId = userSession.UserId, ShelfNO = onShelfModel.ShelfNO, Status = ContainerStatus.EnteredWarehouse, Ids = lstIds });

                    // True when at least one waybill row was updated.
                    returnValue = tab > 0 ? true : false;

                    // One log entry per waybill, each carrying the whole request serialized as
                    // JSON.
                    List<OperationLogModel> lstOperateLogModel = new List<OperationLogModel>();
                    foreach (CabinetWaybillModel cWaybillModel in currentWaybillList)
                    {
                        lstOperateLogModel.Add(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = cWaybillModel.Id,
                            TableName = DBTableName.DeliveryNotice,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.EnteredWarehouse,
                            Contents = $"柜子{cWaybillModel.ContainerNo.Trim()}的运单{cWaybillModel.DONO}进仓成功",
                            JsonData = JsonConvert.SerializeObject(onShelfModel),
                            Remarks = ""
                        });
                    }
                    CommonDALHelper.WriteOperateLog_E(lstOperateLogModel, con);

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnValue;


        }

        #endregion

        #region 柜子运单出仓

        public static bool ContainerWaybillOutOfWarehouse(UserSession userSession, CabinetWaybillModel cabinetWaybillModel)
        {

            var returnValue = false;
            try
            {

                // Only the waybill number is needed, because pieces go out one scan at a time.
                if (String.IsNullOrWhiteSpace(cabinetWaybillModel.DONO))
                {
                    throw new Exception("请输入需要出仓的运单号");
                }

                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询获取运单信息
                    string strSql = $@"select FID as Id ,FSHELFNO as ShelfNO ,FSTATUS as Status,FMarkNO as MarkNo,FDONO as DONO,FContainerNo ContainerNo from T_SAL_CABINETWAYBILL 
                        where FId in (select FCONTAINERID from T_SAL_UNLOADINGCABINET where FWAYBILLNUMBER = @DONO and isnull(FCTN,0)>isnull(FOUTCTN,0)) ;";
                    // Matches only while some unloading row of this number has FCTN greater than
                    // FOUTCTN. Once every piece is out the lookup finds nothing and the "未找到"
                    // exception is thrown. When several waybill rows match, only the first is
                    // used.
                    CabinetWaybillModel currentWaybillModel = con.Query<CabinetWaybillModel>(strSql, new { DONO = cabinetWaybillModel.DONO }).FirstOrDefault();
                    if (currentWaybillModel != null)
                    {
                        //说明是找到了
                        //查看运单是否是已安排线路的订单(出仓必须是已安排线路)
                        if (currentWaybillModel.Status != ContainerStatus.Routed)
                        {
                            //说明不是已安排线路的订单
                            throw new Exception($"已安排线路的运单才可以出仓，运单{cabinetWaybillModel.DONO}不是已安排线路状态");
                        }

                    }
                    else
                    {
                        //说明是根本没找到 报异常
                        throw new Exception($"运单{cabinetWaybillModel.DONO}未找到");
                    }


                    // The first statement counts one piece out on one unloading row of this waybill
                    // that still has a piece in (a single-piece unloading leaves one row per piece).
                    // The second counts one piece out on the waybill. For example, with
                    // FCTN=3 and FOUTCTN=2 this makes 3 and sets OutOfWarehouse. Below that the
                    // status stays Routed, so the next piece can still go out.
                    strSql = $@" update top (1) T_SAL_UNLOADINGCABINET set FOUTCTN=isnull(FOUTCTN,0)+1 where FWAYBILLNUMBER=@DONO and FCONTAINERID=@Id and isnull(FCTN,0)>isnull(FOUTCTN,0);
                                            update T_SAL_CABINETWAYBILL set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId,FOUTCTN=isnull(FOUTCTN,0)+1
                                                        ,FSTATUS=(case when isnull(FCTN,0)=isnull(FOUTCTN,0)+1 then @OutOfWarehouse else @Routed end)
                                                        ,FCHECKOUTDATE=getdate(),FCHECKOUTOPERAERID=@ModifierId where FID = @Id;";

                    // Both statements run as one batch on the connection without a transaction,
                    // and both are keyed by the waybill row Id found above.
                    int tab = con.Execute(strSql, new { ModifierId = userSession.UserId, Routed = ContainerStatus.Routed, OutOfWarehouse = ContainerStatus.OutOfWarehouse, DONO=cabinetWaybillModel.DONO, Id = currentWaybillModel.Id });

                    returnValue = tab > 0 ? true : false;

                    List<OperationLogModel> lstOperateLogModel = new List<OperationLogModel>();
                    // The log is written after the update, on the same connection, and records the
                    // request as JSON.
                    lstOperateLogModel.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = currentWaybillModel.Id,
                        TableName = DBTableName.CabinetWaybill,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.OutOfWarehouse,
                        Contents = $"柜子{currentWaybillModel.ContainerNo.Trim()}的运单{currentWaybillModel.DONO}出仓成功",
                        JsonData = JsonConvert.SerializeObject(cabinetWaybillModel),
                        Remarks = ""
                    });
                    CommonDALHelper.WriteOperateLog_E(lstOperateLogModel, con);

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnValue;


        }

        #endregion

        #region  柜子运单签收
        /// <summary>
        /// 柜子运单签收
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="waybillPhotoModel"></param>
        /// <returns></returns>
        public static bool ContainerWaybillSignFor(UserSession userSession, WaybillPhotoModel waybillPhotoModel)
        {

            // The transaction started below covers the photo replacement, the status change and
            // the log, so they commit or are dropped together.
            var returnValue = false;
            IDbTransaction transaction = null;
            try
            {

                // The waybill number to sign for is required.
                if (string.IsNullOrWhiteSpace(waybillPhotoModel.WaybillNumber))
                {
                    throw new Exception("请输入需要签收的单号");
                }


                //排除图片还没上传就将单号给插入关联图片表的可能
                if (waybillPhotoModel.ImageList == null || waybillPhotoModel.ImageList.Count < 0)
                {
                    // A null image list is rejected here, and the list is checked for at least two
                    // images further down, before any write.
                    throw new Exception("请传入签收图片");
                }


                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed) con.Open();
                    transaction = con.BeginTransaction();

                    //查询获取运单信息
                    string strSql = $@"select FID as Id ,FSHELFNO as ShelfNO ,FSTATUS as Status,FMarkNO as MarkNo,FDONO as DONO,FContainerNo ContainerNo from T_SAL_CABINETWAYBILL 
                        where FId in (select FCONTAINERID from T_SAL_UNLOADINGCABINET where FWAYBILLNUMBER = @DONO) ;";
                    CabinetWaybillModel currentWaybillModel = con.Query<CabinetWaybillModel>(strSql, new { DONO = waybillPhotoModel.WaybillNumber }, transaction: transaction).FirstOrDefault();
                    if (currentWaybillModel != null)
                    {
                        //说明是找到了
                        //查看运单是否是已出仓的订单(签收必须是已出仓)
                        if (currentWaybillModel.Status != ContainerStatus.OutOfWarehouse)
                        {
                            //说明不是已出仓的订单
                            throw new Exception($"已出仓的运单才可以签收，运单{currentWaybillModel.DONO}不是签收");
                        }

                    }
                    else
                    {
                        //说明是根本没找到 报异常
                        throw new Exception($"运单{waybillPhotoModel.WaybillNumber}未找到");
                    }


                    var strImageUriList = waybillPhotoModel.ImageList;

                    //保存签收图片(前端每次有图片就上传保存,不过有可能图片太多上传失败)
                    #region
                    string strForTable = "T_SAL_CABINETWAYBILL";//签收图片的类型固定为：T_SAL_CABINETWAYBILL

                    var lstParas = new List<object>();


                    if (strImageUriList.Count < 2)
                    {
                        throw new Exception($"签收必须有两张图片才可以操作");
                    }

                    // One parameter object per image. When Dapper is given a list it runs the
                    // insert once for each element, so the count returned is the number of images
                    // inserted.
                    for (int i = 0; i < strImageUriList.Count; i++)
                    {
                        var strImageUri = strImageUriList[i];

                        var currentObj = new { TableDataId = currentWaybillModel.Id, ImageUri = strImageUri, ForTable = strForTable, Type = "SignFor" };

                        lstParas.Add(currentObj);
                    }


                    //删除旧图片
                    strSql = $"delete T_BD_FILE where TABLEDATAID=@TableDataId and FORTABLE='{strForTable}';";
                    // Removes every file stored for this row under this table name, whatever its
                    // Type, so signing again replaces the earlier photos instead of adding to
                    // them.
                    con.Execute(strSql, new { TableDataId = currentWaybillModel.Id }, transaction: transaction);

                    //插入新的签收图片

                    strSql = $"insert T_BD_FILE(TABLEDATAID,FORTABLE,FILEURL,TYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);";

                    int tab = con.Execute(strSql, lstParas, transaction: transaction);
                    #endregion


                    // Sets SignFor and overwrites FCHECKOUTDATE and its operator with the time and
                    // user of this signing.
                    strSql = $@"update T_SAL_CABINETWAYBILL set FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId
                                                        ,FSTATUS=@Status,FCHECKOUTDATE=getdate(),FCHECKOUTOPERAERID=@ModifierId
                                                        where FId = @Id;";

                    int tabUpdate = con.Execute(strSql, new { ModifierId = userSession.UserId, Status = ContainerStatus.SignFor, Id = currentWaybillModel.Id }, transaction: transaction);



                    // The result reflects only the status update, not the image inserts.
                    returnValue = tabUpdate > 0 ? true : false;

                    List<OperationLogModel> lstOperateLogModel = new List<OperationLogModel>();
                    lstOperateLogModel.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = currentWaybillModel.Id,
                        TableName = DBTableName.CabinetWaybill,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ContainerWaybillSignFor,
                        Contents = $"柜子{currentWaybillModel.ContainerNo.Trim()}的运单{currentWaybillModel.DONO}签收成功",
                        JsonData = JsonConvert.SerializeObject(waybillPhotoModel),
                        Remarks = ""
                    });
                    // The log is passed the transaction, so it is rolled back with the rest if the
                    // commit is not reached.
                    CommonDALHelper.WriteOperateLog_E(lstOperateLogModel, con, transaction);

                    // Without this commit, the image replacement and the status change are dropped
                    // when the connection is disposed.
                    transaction.Commit();

                }


            }
            catch (Exception ex)
            {
                throw ex;
            }

            return returnValue;


        }
        #endregion

        #region  退回到已进仓

        public static bool ReturnInStock(BatchOperateById batchOperateById, UserSession userSession)
        {

            var returnValue = false;
            try
            {

                // Moves the selected waybill rows from Routed back to EnteredWarehouse and clears
                // their route line. At least one Id is required.
                if (batchOperateById.IdCollection == null || !(batchOperateById.IdCollection.Count > 0))
                {
                    throw new Exception("Please select the waybill that needs to be returned to InStock");
                }
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询获取运单信息
                    string strSql = $@"select FID as Id,FSTATUS as Status,FDONO DONO,FCONTAINERNO ContainerNo,FCABINETLINEID CabinetLineId from T_SAL_CABINETWAYBILL 
                        where FId in @Ids;";

                    // Ids with no matching row are not reported. Only the rows found are checked
                    // and updated.
                    List<CabinetWaybillModel> lstCurrentWaybillModel = con.Query<CabinetWaybillModel>(strSql, new { Ids = batchOperateById.IdCollection }).ToList();


                    List<long> lstCabinetLineId = new List<long>();
                    if (lstCurrentWaybillModel != null && lstCurrentWaybillModel.Count > 0)
                    {
                        if (lstCurrentWaybillModel.Count >= 0)
                        {
                            //说明是找到了
                            //查看运单是否是已安排线路的订单
                            string strOperateDono = "";
                            // Non-Routed waybill numbers are collected into a comma-ended string,
                            // and the route line Ids of the Routed ones are gathered for cleanup.
                            foreach (CabinetWaybillModel currentWaybillModel in lstCurrentWaybillModel)
                            {
                                if (currentWaybillModel.Status != ContainerStatus.Routed)
                                {
                                    //说明不是已安排线路的订单
                                    strOperateDono += $"{currentWaybillModel.DONO},";

                                }
                                else
                                {
                                    lstCabinetLineId.Add(Convert.ToInt64(currentWaybillModel.CabinetLineId));
                                }

                            }

                            // The trailing comma is cut for the message, so "A1,B2," is shown as
                            // "A1,B2". Because any non-Routed row throws here and at least one row
                            // was found, the line Id list is never empty after this point.
                            if (!string.IsNullOrWhiteSpace(strOperateDono))
                            {
                                //说明有的不是已安排线路的订单
                                throw new Exception($"The status of waybill [{strOperateDono.Substring(0, strOperateDono.Length - 1)}] is not 'Planned'");
                            }
                        }
                    }
                    else
                    {
                        //说明是根本没找到 报异常
                        throw new Exception($"Only waybills with a Planned status can be returned");
                    }




                    strSql = $@"Update T_SAL_CABINETWAYBILL set FSTATUS=@Status,FCABINETLINEID='' where FId in @Ids;
                                            delete T_SAL_CABINETLINE where FId in ({string.Join(",", lstCabinetLineId.ToArray())}) 
                                             and FID not in (select FCABINETLINEID from T_SAL_CABINETWAYBILL where FCABINETLINEID in ({string.Join(",", lstCabinetLineId.ToArray())}));
                                            ";

                    int tab = con.Execute(strSql, new { Status = ContainerStatus.EnteredWarehouse, Ids = batchOperateById.IdCollection });

                    // Logs the affected waybills and the operator only after the batch has run.
                    logger.Info($"退回到已进仓成功，修改的运单：{StringUtils.JsonToString(lstCurrentWaybillModel)}操作人信息：{StringUtils.JsonToString(userSession)}");

                    returnValue = tab > 0 ? true : false;

                }


            }
            catch (Exception ex)
            {
                // Failures are logged with the input and the operator, then rethrown to the
                // caller.
                logger.Info($"退回到已进仓失败，传入参数：{StringUtils.JsonToString(batchOperateById)}操作人信息：{StringUtils.JsonToString(userSession)}");
                throw ex;
            }

            return returnValue;


        }

        #endregion
        #region 导出进仓后 添加实际重量 体积 件数 进仓日期 制单日期
        public static string ExportIncoming(UserSession userSession,

                                InsideNOCollectionModel insideNOCollectionModel)
        {
            string fileName = "";
            string strwhere = " 1=1 ";
            try
            {

                // A null model or an empty container list is rejected before any file or database
                // work.
                if (insideNOCollectionModel==null || !(insideNOCollectionModel.InsideNOCollection.Count > 0))
                {
                    throw new Exception("请至少选择一个柜子！");
                }

                string CNTRIDs = string.Join(",", insideNOCollectionModel.InsideNOCollection.ToArray());
                // Used only in the error message. For example, ["A","B"] becomes "A','B".
                string GetCtrids = CNTRIDs.Replace(",", "','");
                // The list is bound as a parameter, which Dapper expands into one parameter per
                // InsideNO.
                strwhere += "and d.InsideNO in @InsideNOs";
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string filePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // fPath is the output directory and templatePath the workbook template, both
                    // under the configured export root.
                    string fPath = string.Format($"{filePath}\\{ExportFilePath.ExportPath}");

                    string templatePath = string.Format($"{filePath}\\{ExportFilePath.ExportIncomingTemplate}");
                    //每次打印清单删除以前打印的清单保留当前电脑最新的文档
                    MIROVIA.Services.LY.Library.FileHelper.DeleteSpecialDirectoryData(fPath, 5);

                    List<SendWaybillModel> sendWaybill = new List<SendWaybillModel>();

                    // b sums quantity, weight and volume per waybill and container from
                    // T_SAL_CONTAINER_W. Weight is cut to an integer and volume rounded to three
                    // decimals. Rows are ordered by container entry serial number, then by waybill
                    // number.
                    string strSql = $@"select d.ExternalNO,a.State,a.Number,
                    d.InsideNO,a.Marks as ShippingMarksNumber,a.Address,a.Tel ,a.Postcode,a.Consignees,a.CustomerName,
                    a.GoodsName,a.Remarks,convert(int,b.Weight) as Weight,b.QTY,convert(decimal(18,3),b.Volume) as Volume,a.Number,a.CreateDate,c.SerialNumber
                    from V_SAL_WayBill a  
                    left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                    left join V_SAL_Container d on c.ContainerId=d.Id 
                    left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                    from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as b on b.FWAYBILLID=a.Id and b.FCONTAINERID=d.Id
                        where {strwhere} group by d.ExternalNO,a.State,a.GoodsName,a.Remarks,b.Weight,b.QTY,b.Volume,a.Number,a.StorageDate,a.Number,
									d.InsideNO  ,a.Marks ,a.Address,a.Tel,a.Postcode,a.Consignees,a.CustomerName,a.CreateDate,c.SerialNumber order by c.SerialNumber,a.Number";


                    sendWaybill = con.Query<SendWaybillModel>(strSql, new { InsideNOs = insideNOCollectionModel.InsideNOCollection }).ToList();
                    // When the selected containers hold no waybills, no file is written and the
                    // method throws.
                    if (sendWaybill.Count>0)
                    {
                        #region 拼接 路径 和 文件命名 并填充

                        // The stamp runs to the second, so two exports made in the same second get
                        // the same name.
                        fileName = $"Incoming_" + $"{DateTime.Now.ToString("yyyyMMddHHmmss")}.xlsx";
                        string strFilePath = ExcelHeper.ExportIncoming(userSession, templatePath, $"{fPath}\\{fileName}", sendWaybill);
                        #endregion
                    }
                    else
                    {
                        throw new Exception($"{GetCtrids}等未选择任何运单，不能打印清单！！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Only the file name is returned, not the full path. An empty string is never
            // returned, because every path without a file throws.
            return fileName;
        }
        #endregion

    }
}
