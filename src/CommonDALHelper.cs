using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using log4net;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 公共数据访问：操作日志与公共查询
    /// </summary>
    public static partial class CommonDALHelper
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        #region 操作日志
        /// <summary>
        /// 写单据操作日志（T_BD_OPERATIONLOG）；conn 为空时自开连接
        /// </summary>
        public static void WriteOperateLog(OperationLogModel operationLog, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            WriteLog("T_BD_OPERATIONLOG", operationLog == null ? null : new List<OperationLogModel> { operationLog }, conn, transaction);
        }

        /// <summary>
        /// 批量写单据操作日志（T_BD_OPERATIONLOG）
        /// </summary>
        public static void WriteOperateLog(List<OperationLogModel> operationLogs, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            WriteLog("T_BD_OPERATIONLOG", operationLogs, conn, transaction);
        }

        /// <summary>
        /// 写派送单据操作日志（T_BD_OPERATIONLOG_D）
        /// </summary>
        public static void WriteOperateLog_D(List<OperationLogModel> operationLogs, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            WriteLog("T_BD_OPERATIONLOG_D", operationLogs, conn, transaction);
        }

        /// <summary>
        /// 写快递操作日志（T_BD_OPERATIONLOG_E）
        /// </summary>
        public static void WriteOperateLog_E(List<OperationLogModel> operationLogs, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            WriteLog("T_BD_OPERATIONLOG_E", operationLogs, conn, transaction);
        }

        /// <summary>
        /// 写单条快递操作日志（T_BD_OPERATIONLOG_E）
        /// </summary>
        public static void WriteOperateLog_E(OperationLogModel operationLog, IDbConnection conn = null, IDbTransaction transaction = null)
        {
            WriteLog("T_BD_OPERATIONLOG_E", operationLog == null ? null : new List<OperationLogModel> { operationLog }, conn, transaction);
        }

        private static void WriteLog(string table, List<OperationLogModel> operationLogs, IDbConnection conn, IDbTransaction transaction)
        {
            if (operationLogs == null || operationLogs.Count == 0) return;
            foreach (OperationLogModel log in operationLogs.Where(l => l != null && string.IsNullOrWhiteSpace(l.OperateDate)))
            {
                log.OperateDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            string sql = $@"insert {table}(FUSERID,FBILLID,FTABLENAME,FOPERATEDATE,FOPERATETYPE,FCONTENTS,FJSONDATA,FREMARKS)
                            values(@UserId,@BillId,@TableName,@OperateDate,@OperateType,@Contents,@JsonData,@Remarks);";
            List<OperationLogModel> rows = operationLogs.Where(l => l != null).ToList();
            if (conn == null)
            {
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    connection.Execute(sql, rows);
                }
            }
            else
            {
                conn.Execute(sql, rows, transaction);
            }
        }
        #endregion

        #region 数字格式
        /// <summary>
        /// 体积、计费数量保留的小数位数
        /// </summary>
        public const int DecimalDigitLength = 3;

        /// <summary>
        /// 按 DecimalDigitLength 位小数生成的数字格式串（如 "0.000"）
        /// </summary>
        public static string GetDecimalDigitString()
        {
            return DecimalDigitLength > 0 ? "0." + new string('0', DecimalDigitLength) : "0";
        }
        #endregion
    }
}
