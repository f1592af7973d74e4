/*
 * Quartz job that runs EvmedorDALHelper.EvmedorPush_YC_New on a thread-pool thread, logging a
 * start line and, on failure, the exception message with a timestamp.
 */
using log4net;
using Quartz;
using System;
using System.Threading.Tasks;
using MIROVIA.Services.LY.DAL.WstDAL;
using MIROVIA.Services.LY.Library;

namespace MIROVIA.Services.LY.DAL.Job
{
    [DisallowConcurrentExecution]
    public class EvmedorYCJob : IJob
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Run(new Action(() =>
             {
                 try
                 {
                     logger .Info( "开始执行扬城推送任务");
                     EvmedorDALHelper.EvmedorPush_YC_New();
                 }
                 catch (Exception ex)
                 {
                     // The exception is swallowed here, so the task returned to Quartz completes
                     // normally, and no completion line is written.
                     logger.Error("执行失败" + DateTime.Now.ToString() + ":" + ex.Message);
                 }

             })
           );

        }
    }
}
