using System;
using System.Diagnostics;
using System.Reflection;

namespace Saver
{
    /// <summary>
    /// This class is supposed to be concerned with application logic as opposed to framework logic.
    /// This was created to facilitate portability to existing projects.
    /// </summary>
    public static class Log
    {
        public static string _SOURCE_APP = "Saver.Log";  // must always be set
        public static string SOURCE_APP { get { return _SOURCE_APP; } set { _SOURCE_APP = value; } }
        private const string TARGET_LOG = "Application";

        public static void WriteError(Exception ex)
        {
            if (ex != null)
            {
                Write(EventLogEntryType.Error, "{0}", ex.ToString());
            }
        }
        public static void WriteError(string txt, params object[] args)
        {
            Write(EventLogEntryType.Error, txt, args);
        }

        public static void Write(EventLogEntryType elet, string txt, params object[] args)
        {
            // Null or empty text writes nothing.
            if (string.IsNullOrEmpty(txt))
            {
                return;
            }

            try
            {
                // txt is a composite format string. Braces without matching args make Format
                // throw, and then Trace gets the exception instead of the message, so
                // WriteError(Exception) passes the exception's text as an argument.
                string fullmsg = string.Format(txt, args);

                string SourceApp = SOURCE_APP;

                try
                {
                    // The source name becomes SOURCE_APP, a dot, then the name of the first
                    // assembly found.
                    Assembly asmbly = Assembly.GetEntryAssembly();
                    if (asmbly == null) { asmbly = Assembly.GetCallingAssembly(); }
                    if (asmbly == null) { asmbly = Assembly.GetExecutingAssembly(); }
                    if (asmbly == null) { asmbly = Assembly.GetAssembly(typeof(Log)); }
                    if (asmbly != null)
                    {
                        SourceApp = string.Format("{0}.{1}", SOURCE_APP, asmbly.GetName().Name);
                    }
                    else
                    {
                        SourceApp = "UnknownSource";
                    }
                }
                catch { }

                // Creating an event source usually needs administrative rights. Any failure in
                // this block goes to Trace and never reaches the caller.
                if (!EventLog.SourceExists(SourceApp))
                {
                    EventLog.CreateEventSource(SourceApp, TARGET_LOG);
                }
                EventLog.WriteEntry(SourceApp, fullmsg, elet);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
    }
}
