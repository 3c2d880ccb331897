/*
 * Writes timestamped log lines to the console and to a file next to the executing assembly, or to
 * Debug.log when the command line contains -debug. One lock serializes every console and file
 * write. The file writer is opened in append mode on the first logged line and then reused for the
 * life of the process.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Galrotro
{
    public static class LogHelper
    {
        private static object oLock = new object();
        private static string logPath = null;
        private static System.IO.StreamWriter swLog = null;

        static LogHelper()
        {
            try
            {
                logPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Assembly.GetExecutingAssembly().GetName().Name + ".log");
                if (Environment.CommandLine.Contains("-debug"))
                {
                    // Element 1 is the first argument after the program path. If that argument is
                    // -debug itself, GetDirectoryName returns an empty string and the log becomes
                    // Debug.log in the working directory. If -debug appears only inside the
                    // program path and no argument follows, index 1 is out of range and the
                    // rethrow below fails the type's initialization.
                    logPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Environment.GetCommandLineArgs()[1]), "Debug.log");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ERROR:LogHelper():" + ex.Message);
                // Rethrowing from a static constructor leaves the type unusable: every later call
                // to any LogHelper method throws TypeInitializationException.
                throw;
            }
        }

        public static void PrintMessage(string message)
        {
            lock (oLock)
            {
                try
                {
                    // These culture changes persist on the calling thread, so later number and
                    // date formatting on that thread also becomes invariant.
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                    Console.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + ":" + message);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("ERROR:LogMessage():" + ex.Message);
                }
            }
        }

        /// <summary>
        /// With flush set to false, the line may stay in the writer's buffer until a later flushing
        /// call. The speed test sampling loops pass false so per-sample logging stays cheap.
        /// </summary>
        public static void LogMessage(string message, bool flush = true)
        {
            lock (oLock)
            {
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                    Console.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + ":" + message);
                    if (swLog == null)
                    {
                        // A failure to open the file is caught below and only reported to stderr.
                        // The writer stays null, so the next call tries again.
                        swLog = System.IO.File.AppendText(logPath);
                    }
                    swLog.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + ":" + message);
                    if (flush)
                    {
                        swLog.Flush();
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("ERROR:LogMessage():" + ex.Message);
                }
            }
        }

        public static void LogError(Exception exception)
        {
            lock (oLock)
            {
                try
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
                    Console.Error.WriteLine("ERROR:" + exception.Message + Environment.NewLine + exception.StackTrace + Environment.NewLine);
                    if (swLog == null)
                    {
                        swLog = System.IO.File.AppendText(logPath);
                    }
                    // Unlike LogMessage, the file line here uses a timestamp without milliseconds,
                    // includes the stack trace, and is always flushed.
                    swLog.WriteLine(DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " : ERROR:" + exception.Message + Environment.NewLine + exception.StackTrace);
                    swLog.Flush();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("ERROR:LogMessage():" + ex.Message);
                }
            }
        }

    }
}
