/*
 * Quartz job that runs EvmedorDALHelper.EvmedorPush on a thread-pool thread and logs the start
 * time, any exception message and a finish time.
 */
using log4net;
using Quartz;
using System;
using System.Threading.Tasks;
using MIROVIA.Services.LY.DAL.WstDAL;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL.Job
{
    /// <summary>
    /// Quartz will not start this job definition again while an earlier run is still executing.
    /// </summary>
    [DisallowConcurrentExecution]
    public class EvmedorJob : IJob
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Run(new Action(() =>
             {
                 try
                 {
                     logger.Info("执行定时任务开始时间："+DateTime.Now.ToString());
                     EvmedorDALHelper.EvmedorPush();
                 }
                 catch (Exception ex)
                 {
                     logger.Error("执行失败"+DateTime.Now.ToString() + ":" + ex.Message);
                 }
                 // Sits after the catch, so it is logged whether the push succeeded or threw.
                 logger.Info("执行定时任务完成"+DateTime.Now.ToString());
             })
           );

        }
    }
}
