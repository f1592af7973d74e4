using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;

namespace Backend.Tests
{
    /// <summary>
    /// In the test host, Mono's System.Web, when its runtime first starts, puts a web configuration in place
    /// of the test assembly's App.config (it holds no appSettings, so ConnectString would read empty for
    /// every later test). Tests that make System.Web objects call Keep() first: it starts that runtime
    /// once and puts the tests' App.config back.
    /// </summary>
    internal static class MonoWebConfig
    {
        private static readonly object Own = Start();

        private static object Start()
        {
            FieldInfo field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object own = field?.GetValue(null);
            new HttpResponse(TextWriter.Null);
            field?.SetValue(null, own);
            return own;
        }

        internal static void Keep()
        {
            GC.KeepAlive(Own);
        }
    }
}
