/*
 * Quartz job that runs DiPaiOrderDALHelper.PushDiPaiOrderTrackToYiJingTong on a thread-pool
 * thread, logging the start, any failure message and the finish with timestamps.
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
    /// Prevents overlapping runs of this job definition.
    /// </summary>
    [DisallowConcurrentExecution]
    public class YiJingTongJob : IJob
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Run(new Action(() =>
             {
                 try
                 {
                     logger.Info("易境通推送轨迹图片执行定时任务开始时间：" + DateTime.Now.ToString());
                     DiPaiOrderDALHelper.PushDiPaiOrderTrackToYiJingTong();
                 }
                 catch (Exception ex)
                 {
                     logger.Error("易境通推送轨迹图片执行失败" + DateTime.Now.ToString() + ":" + ex.Message);
                 }
                 // Sits outside the try, so the finish line follows both a success and a logged
                 // failure.
                 logger.Info("易境通推送轨迹图片执行定时任务完成" + DateTime.Now.ToString());
             })
           );

        }
    }
}
