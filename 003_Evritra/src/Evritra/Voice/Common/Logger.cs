/*
 * Wraps one log4net logger behind a process-wide singleton and writes entries as class::method:
 * followed by the message. Nothing is written until LoadConfig or LoadConfig2 succeeds; before
 * that, and after a failed load, every logging call returns at once because _isLoaded is false. A
 * load builds a size-rolling UTF-8 file appender, creates a named log4net repository and sets its
 * threshold from a registry value or the given default. It also subscribes to unhandled
 * exceptions, so crashes are written at Fatal level. Each level method checks log4net's enabled
 * flag for that level before formatting, so suppressed levels cost no string work.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;
using Evritra.Voice.Common.AppControl;
using Microsoft.Win32;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;
using log4net.Repository;
using System.Reflection;

namespace Evritra.Voice.Common
{
    public class Logger
    {
        /// <summary>
        /// Guards only the first creation of the singleton.
        /// </summary>
        private static object _slock = new object();

        /// <summary>
        /// The caller's text is passed in as argument {2}, so any braces left in it after
        /// FormatMessage are not parsed again. Example: Info("FileHelper", "FindRecentFile",
        /// "Begin, type is {0}", "Word") writes "FileHelper::FindRecentFile:" and then "Begin, type
        /// is Word" on the next line.
        /// </summary>
        private const string messageFormat = "{0}::{1}:\r\n{2}";
        private const string messageFormatWithExceptinCallStack = "{0}::{1}:\r\n{2}\r\n\tException:\t{3}\r\n\tMessage:\t{4}\r\n\tCallStack:\r\n\t{5}";
        private const string messageFormatWithInnerExceptinCallStack = "{0}::{1}:\r\n{2}\r\n\tException:\t{3}\r\n\tMessage:\t{4}\r\n\tCallStack:\r\n\t{5}\r\n\tInner Ex:\t{6}\r\n\tMessage:\t{7}\r\n\tCallStack:\r\n\t{8}";

        private string _logPath;
        private static Logger _sInstance;
        private ILog _log;
        /// <summary>
        /// True only after a load completes. Every public logging method checks it first, and each
        /// load clears it before starting, so a failed load leaves logging off.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from creating two instances.
        /// </summary>
        public static Logger Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_slock)
                    {
                        if (_sInstance == null)
                        {
                            _sInstance = new Logger();
                        }
                    }
                }

                return _sInstance;
            }
        }

        /// <summary>
        /// The logTag overloads pass an empty method name. A tag "App" therefore gives a header of
        /// "App:::" followed by the message on the next line.
        /// </summary>
        public void Warn(string logTag, string message, params object[] args)
        {
            if (_isLoaded)
            {
                Warn(logTag, string.Empty, message, args);
            }
        }

        public void Warn(string className, string methodName, string message, params object[] args)
        {
            if (_isLoaded && _log.IsWarnEnabled)
            {
                string formatMessage = FormatMessage(message, args);

                _log.WarnFormat(messageFormat, className, methodName, formatMessage);
            }
        }

        public void Fatal(string logTag, string message, params object[] args)
        {
            if (_isLoaded)
            {
                Fatal(logTag, string.Empty, message, args);
            }
        }

        public void Fatal(string className, string methodName, string message, params object[] args)
        {
            if (_isLoaded && _log.IsFatalEnabled)
            {
                string formatMessage = FormatMessage(message, args);

                _log.FatalFormat(messageFormat, className, methodName, formatMessage);
            }
        }

        public void Info(string className, string methodName, string message, params object[] args)
        {
            if (_isLoaded && _log.IsInfoEnabled)
            {
                string formatMessage = FormatMessage(message, args);

                _log.InfoFormat(messageFormat, className, methodName, formatMessage);
            }
        }

        public void Info(string logTag, string message, params object[] args)
        {
            if (_isLoaded)
            {
                Info(logTag, string.Empty, message, args);
            }
        }

        public void Error(string className, string methodName, string message, params object[] args)
        {
            if (_isLoaded && _log.IsErrorEnabled)
            {
                string formatMessage = FormatMessage(message, args);

                _log.ErrorFormat(messageFormat, className, methodName, formatMessage);
            }
        }

        public void Error(string logTag, string message, params object[] args)
        {
            if (_isLoaded)
            {
                Error(logTag, string.Empty, message, args);
            }
        }

        public void Debug(string className, string methodName, string message, params object[] args)
        {
            if (_isLoaded && _log.IsDebugEnabled)
            {
                string formatMessage = FormatMessage(message, args);

                _log.DebugFormat(messageFormat, className, methodName, formatMessage);
            }
        }

        public void Debug(string logTag, string message, params object[] args)
        {
            if (_isLoaded)
            {
                Debug(logTag, string.Empty, message, args);
            }
        }

        /// <summary>
        /// Writes the object's ToString followed by one tab-indented name:value line for each
        /// readable public instance property, at Debug level only. A property whose getter throws
        /// is written with a failure note, so one bad property does not drop the rest; this
        /// includes an indexer, which is called here with no index.
        /// </summary>
        public void DumpObject(string className, string methodName, object target)
        {
            if (_isLoaded && _log.IsDebugEnabled && target != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}:{1}", "DumpObject", target);

                try
                {
                    PropertyInfo[] properties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    object[] noIndex = new object[0];
                    foreach (PropertyInfo pi in properties)
                    {
                        if (pi.CanRead)
                        {
                            try
                            {
                                sb.AppendFormat("\r\n\t{0}:{1}", pi.Name, pi.GetValue(target, noIndex));
                            }
                            catch
                            {
                                sb.AppendFormat("\r\n\t{0}:{1}", pi.Name, "Faied to get property value");
                            }
                        }
                    }
                }
                catch
                {
                    sb.Append("\r\n\tFailed to dump object");
                }

                _log.DebugFormat(messageFormat, className, methodName, sb);
            }
        }

        [Conditional("DEBUG")]
        public void Assert(bool condition)
        {
            if (_isLoaded && _log.IsDebugEnabled)
            {
            }
        }

        [Conditional("DEBUG")]
        public void Assert(bool condition, string message)
        {
            if (_isLoaded && _log.IsDebugEnabled)
            {
            }
        }

        [Conditional("DEBUG")]
        public void Assert(bool condition, string message, string detailMessage)
        {
            if (_isLoaded && _log.IsDebugEnabled)
            {
            }
        }

        /// <summary>
        /// Fills placeholders only when args are given, so a message with literal braces and no
        /// args passes through unchanged. If string.Format throws, for example on "{1}" with a
        /// single arg, the raw message is logged and the entry is kept.
        /// </summary>
        private string FormatMessage(string message, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }

            try
            {
                return string.Format(message, args);
            }
            catch
            {
                return message;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get a Logger.
        /// </summary>
        private Logger()
        {
        }

        /// <summary>
        /// Sets up a UTF-8 log that rolls by size under CommonApplicationData\Evritra\appName\log.
        /// The repository name defaults to logFile. A null logFile uses the log4net default logger.
        /// CreateRepository throws for a name that already exists, so loading again with the same
        /// repository name leaves logging off.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, ControlAppDomain = true)]
        public void LoadConfig(string appName, string logFile, string logRepository = null, string defaultLevel = "OFF")
        {
            // Cleared first, so any early return or exception below leaves logging off.
            _isLoaded = false;

            if (logRepository == null)
            {
                // Example: LoadConfig("App", "voice") uses the repository name "voice".
                logRepository = logFile;
            }

            try
            {
                // A null logFile skips the appender, threshold and crash handler set up below. It
                // uses the logger named Log4net.Default from this assembly's repository.
                if (logFile == null)
                {
                    // ref : https://stackoverflow.com/questions/1725704/log4net-and-default-logger
                    _log = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "Log4net.Default");

                    _isLoaded = true;

                    return;
                }

                RollingFileAppender appender = new RollingFileAppender();
                appender.AppendToFile = false;
                // 5 * 1024 * 1024 = 5,242,880 bytes per file. With MaxSizeRollBackups at 3, at
                // most three rolled files are kept besides the current one.
                appender.MaxFileSize = 5 * 1024 * 1024;
                appender.Encoding = Encoding.UTF8;
                appender.MaxSizeRollBackups = 3;
                appender.RollingStyle = RollingFileAppender.RollingMode.Size;

                _logPath = GetLogPath(appName, "log");

                if (string.IsNullOrEmpty(_logPath))
                {
                    return;
                }

                // Example: appName "App", logFile "voice" and user name "u1" give
                // App\log\voice.u1.DotNet.log under CommonApplicationData, so each Windows user
                // writes a separate file.
                appender.File = _logPath + "\\" + logFile + "." + Environment.UserName + ".DotNet.log";
                appender.Layout = new PatternLayout("%date [%thread] %-5level - %message%newline");
                appender.ImmediateFlush = true;
                // ActivateOptions applies the settings above, so it comes after all of them and
                // before the appender is handed to the repository.
                appender.ActivateOptions();

                ILoggerRepository loggerRepository = LogManager.CreateRepository(logRepository);

                // A string value "logLevel" under HKLM\SOFTWARE\Evritra\quatavik overrides
                // defaultLevel. Values that are not strings, and read errors, keep the default. A
                // 32-bit process reads the 32-bit registry view.
                string level = defaultLevel;
                try
                {
                    var register = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\quatavik");
                    if (register != null)
                    {
                        var logLevel = register.GetValue("logLevel") as string;
                        if (logLevel != null)
                        {
                            level = logLevel;
                        }
                    }
                }
                catch (Exception)
                {

                }
                // The switch is case-sensitive. "debug", "Verbose" or any other unlisted string
                // falls to the default and gives Error, and so does a null defaultLevel when the
                // registry supplies no value.
                if (level != null)
                {
                    switch (level)
                    {
                        case "DEBUG":
                            loggerRepository.Threshold = Level.Debug;
                            break;
                        case "ERROR":
                            loggerRepository.Threshold = Level.Error;
                            break;
                        case "FATAL":
                            loggerRepository.Threshold = Level.Fatal;
                            break;
                        case "WARN":
                            loggerRepository.Threshold = Level.Warn;
                            break;
                        case "INFO":
                            loggerRepository.Threshold = Level.Info;
                            break;
                        case "OFF":
                            loggerRepository.Threshold = Level.Off;
                            break;
                        default:
                            loggerRepository.Threshold = Level.Error;
                            break;
                    }
                }
                else
                {
                    loggerRepository.Threshold = Level.Error;
                }

                // Attaches the appender to the root of this repository only, so other log4net
                // repositories are not affected.
                BasicConfigurator.Configure(loggerRepository, appender);

                // Gets the logger named "Logger" from the new repository, and every level method
                // writes through it.
                _log = LogManager.GetLogger(logRepository, "Logger");

                // Each successful load adds one more subscription, and each subscription writes
                // its own Fatal entry for a crash.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

                _isLoaded = true;
            }
            catch (Exception)
            {
                _isLoaded = false;
            }
        }

        /// <summary>
        /// Under code access security, callers need the ControlAppDomain permission; both loaders
        /// subscribe to AppDomain.UnhandledException.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, ControlAppDomain = true)]
        public void LoadConfig2(string logFullname, string logRepository = null, string defaultLevel = "OFF")
        {
            // Same as LoadConfig, but it writes to the full path given and uses repository
            // "QuatavikLog" when none is passed. A second call without a repository name hits that
            // existing name, so logging ends up off.
            _isLoaded = false;

            if (logRepository == null)
            {
                logRepository = "QuatavikLog";
            }

            try
            {
                if (logRepository == null)
                {
                    // ref : https://stackoverflow.com/questions/1725704/log4net-and-default-logger
                    _log = LogManager.GetLogger(Assembly.GetExecutingAssembly(), "Log4net.Default");

                    _isLoaded = true;

                    return;
                }

                RollingFileAppender appender = new RollingFileAppender();
                appender.AppendToFile = false;
                appender.MaxFileSize = 5 * 1024 * 1024;
                appender.Encoding = Encoding.UTF8;
                appender.MaxSizeRollBackups = 3;
                appender.RollingStyle = RollingFileAppender.RollingMode.Size;
                // logFullname is used unchanged as the file path; unlike LoadConfig, no app folder
                // or user name is added.
                appender.File = logFullname;
                appender.Layout = new PatternLayout("%date [%thread] %-5level - %message%newline");
                appender.ImmediateFlush = true;
                appender.ActivateOptions();

                ILoggerRepository loggerRepository = LogManager.CreateRepository(logRepository);

                string level = defaultLevel;
                try
                {
                    var register = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\quatavik");
                    if (register != null)
                    {
                        var logLevel = register.GetValue("logLevel") as string;
                        if (logLevel != null)
                        {
                            level = logLevel;
                        }
                    }
                }
                catch (Exception)
                {

                }
                // Same level mapping as LoadConfig: an unlisted or null level gives Error.
                if (level != null)
                {
                    switch (level)
                    {
                        case "DEBUG":
                            loggerRepository.Threshold = Level.Debug;
                            break;
                        case "ERROR":
                            loggerRepository.Threshold = Level.Error;
                            break;
                        case "FATAL":
                            loggerRepository.Threshold = Level.Fatal;
                            break;
                        case "WARN":
                            loggerRepository.Threshold = Level.Warn;
                            break;
                        case "INFO":
                            loggerRepository.Threshold = Level.Info;
                            break;
                        case "OFF":
                            loggerRepository.Threshold = Level.Off;
                            break;
                        default:
                            loggerRepository.Threshold = Level.Error;
                            break;
                    }
                }
                else
                {
                    loggerRepository.Threshold = Level.Error;
                }

                BasicConfigurator.Configure(loggerRepository, appender);

                _log = LogManager.GetLogger(logRepository, "Logger");

                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

                _isLoaded = true;
            }
            catch (Exception)
            {
                _isLoaded = false;
            }
        }

        /// <summary>
        /// Runs when an exception goes unhandled in the AppDomain. The format places argument 1
        /// first, so the entry reads "Applicaton crash!!!" and then the exception's ToString on the
        /// next line.
        /// </summary>
        private void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            _sInstance.Fatal("App", "UnhandledExceptionHandler", "{1}\r\n{0}", new object[] { e, "Applicaton crash!!!" });

        }

        /// <summary>
        /// Returns CommonApplicationData\Evritra\appName\folder and creates it if missing. Returns
        /// an empty string if it cannot be created, which LoadConfig treats as "do not log".
        /// </summary>
        private string GetLogPath(string appName, string folder)
        {
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evritra", appName, folder);
                if (!Directory.Exists(path))
                {
                    // CreateDirectory also creates any missing parent folders on the way.
                    Directory.CreateDirectory(path);
                }

                return path;
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }
    }
}
