/*
 * Runs a named task by matching the name exactly; an unknown name does nothing. Each task writes
 * one timestamped line to a new text file under C:\test.
 */
using System;

namespace MIROVIA.Services.LY.DAL.ToolClass
{
    public class TaskWay
    {
        public void ForTask(string name)
        {
            switch (name)
            {
                case "写日志":
                    WriteLog();
                    break;
                case "发短信":
                    PostNote();
                    break;
                default:
                    break;
            }
        }
        public void WriteLog()
        {
            // The file name includes the time down to the second. Calls in the same second append
            // to one file, and later calls create new files. C:\test must already exist, or
            // File.Create throws.
            string ymdh = @"C:\test\任务1" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "隔开.txt";
            if (!System.IO.File.Exists(ymdh))
            {
                // Closes the new file before the StreamWriter reopens it in append mode.
                System.IO.FileStream ffs = System.IO.File.Create(ymdh);
                ffs.Close();
                ffs.Dispose();
            }
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(ymdh, true))
            {
                sw.WriteLine(System.DateTime.Now.ToString("HHmmss") + ":ff1");
            }
        }
        /// <summary>
        /// Writes a file in the same way as WriteLog, only with a different name prefix; the code
        /// here sends nothing.
        /// </summary>
        public void PostNote()
        {
            string ymdh = @"C:\test\发短信" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "隔开.txt";
            if (!System.IO.File.Exists(ymdh))
            {
                System.IO.FileStream ffs = System.IO.File.Create(ymdh);
                ffs.Close();
                ffs.Dispose();
            }
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(ymdh, true))
            {
                sw.WriteLine(System.DateTime.Now.ToString("HHmmss") + ":ff1");
            }
        }



    }
}
