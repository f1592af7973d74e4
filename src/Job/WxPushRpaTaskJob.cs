/*
 * Two Quartz jobs for WxPushRpaHelper: one creates the daily TRACK_PULL task, and the other reaps
 * expired tasks. Both run on a thread-pool thread and swallow exceptions after logging them.
 */
using log4net;
using Quartz;
using System;
using System.Threading.Tasks;

namespace MIROVIA.Services.LY.DAL.Job
{
    [DisallowConcurrentExecution]
    public class TrackPullTaskJob : IJob
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Run(() =>
            {
                try
                {
                    // DateTime.Today is the local date at midnight, so every run on one day passes
                    // the same value.
                    WxPushRpaHelper.CreateDailyTrackPullTask(DateTime.Today);
                }
                catch (Exception ex)
                {
                    // The exception object is passed as well, so log4net records its stack trace,
                    // unlike the reaper's message-only log.
                    logger.Error("创建每日TRACK_PULL任务失败：" + ex.Message, ex);
                }
            });
        }
    }

    [DisallowConcurrentExecution]
    public class WxPushRpaReaperJob : IJob
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        public async Task Execute(IJobExecutionContext context)
        {
            await Task.Run(() =>
            {
                try
                {
                    WxPushRpaHelper.ReapExpiredTasks();
                }
                catch (Exception ex)
                {
                    logger.Error("RPA租约回收Job执行失败：" + ex.Message);
                }
            });
        }
    }
}
