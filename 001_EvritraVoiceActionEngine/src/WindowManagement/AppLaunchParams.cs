/*
 * Holds one app's launch description and checks each value in its property setter as it is
 * assigned. A rejected value is logged through Logger and its backing field keeps its previous
 * value, which is null during construction, so callers get nulls rather than exceptions. The main
 * constructor sets AppType first because the ExecStr, InitFile and WorkingDir setters branch on
 * it. Win32 paths are expanded from environment variables, checked on disk and lower-cased. The
 * private fields are marked for Json.NET.
 */
using System;
using Evritra.Voice.Common;
using System.IO;
using Newtonsoft.Json;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    public class AppLaunchParams
    {
        private static string ClassName = "AppLaunchParams";

        public const string Win32 = "Win32";
        public const string WinRT = "WinRT";
        public const string URI = "URI";

        [JsonProperty] private string m_AppName;
        [JsonProperty] private string m_AppType;
        [JsonProperty] private string m_ExecStr;
        [JsonProperty] private string m_InitFile;
        [JsonProperty] private string m_Args;
        [JsonProperty] private string m_WorkingDir;

        public string AppName
        {
            get => m_AppName;
            // Empty input is stored as null; anything else is lower-cased, so "Notepad" becomes
            // "notepad".
            set => m_AppName = (string.IsNullOrEmpty(value)) ? null : value.ToLower();
        }

        public string AppType
        {
            get => m_AppType;
            set
            {
                // Null, empty, or any string other than the three constants (compared with case
                // counting) is only logged, and m_AppType keeps its previous value.
                if (string.IsNullOrEmpty(value)) //mandatory
                {
                    Logger.Instance.Error(ClassName, "AppType", "AppLaunchParams: AppType cannot be null!");
                }
                else if (!value.Equals(Win32) && !value.Equals(WinRT) && !value.Equals(URI))
                {
                    Logger.Instance.Error(ClassName, "AppType", "AppLaunchParams: Incorrect appType=" + value + " given");
                }
                else
                {
                    m_AppType = value;
                }
            }
        }
        /// <summary>
        /// For WinRT, URI or an unset AppType, the value is stored unchanged. It serves as the
        /// AppUserModelId for WinRT and as the shell target for the other types.
        /// </summary>
        public string ExecStr
        {
            get => m_ExecStr;
            set
            {
                //This is the most important field to check the app installation status
                if (string.IsNullOrEmpty(value) && !URI.Equals(AppType))
                {
                    // An empty value is allowed only for URI. If AppType is still null,
                    // URI.Equals(null) is false, so an empty value is rejected here.
                    Logger.Instance.Error(ClassName, "ExecStr", "AppLaunchParam: ExecStr cannot be null unless it is URI!");
                }
                else if (Win32.Equals(AppType))
                {
                    value = Environment.ExpandEnvironmentVariables(value); //Otherwise File.Exists will result in invalid file path error
                    // The existence check runs after expansion. A Win32 path missing on disk is
                    // dropped, which leaves ExecStr null.
                    if (!File.Exists(value))
                    {
                        Logger.Instance.Error(ClassName, "ExecStr", "AppLaunchParams: execStr=" + value + " given for " + AppType + " app is not valid file");
                    }
                    else
                    {
                        // Lower-casing does not affect window matching, because NormalizePath
                        // upper-cases both sides.
                        m_ExecStr = value.ToLower();
                    }
                }
                else
                {
                    //treat it as WinRT for now.
                    m_ExecStr = value;
                }
            }
        }
        public string InitFile
        {
            get => m_InitFile;
            set
            {
                // InitFile and WorkingDir are kept only for Win32 apps. For any other type, or for
                // an empty value, the field stays null.
                if (Win32.Equals(AppType))
                {
                    if (string.IsNullOrEmpty(value))
                    {
                    }
                    else
                    {
                        value = Environment.ExpandEnvironmentVariables(value).ToLower();
                        
                        if (!File.Exists(value))
                        {
                            Logger.Instance.Error(ClassName, "InitFile", "AppLaunchParams: initFile=" + value + " is not a valid file");
                        }
                        else 
                        {
                            m_InitFile = value;
                        }
                    }
                }
            }
        }
        public string Args
        {
            get => m_Args;
            // Empty becomes null; otherwise variables such as %USERPROFILE% are expanded, but the
            // text is not checked in any other way.
            set => m_Args = string.IsNullOrEmpty(value) ? null : Environment.ExpandEnvironmentVariables(value);
        }
        public string WorkingDir
        {
            get => m_WorkingDir;
            set
            {
                if (Win32.Equals(AppType))
                {
                    if (string.IsNullOrEmpty(value))
                    {
                    }
                    else
                    {
                        value = Environment.ExpandEnvironmentVariables(value).ToLower();
                        // Uses Directory.Exists rather than File.Exists because this value becomes
                        // ProcessStartInfo.WorkingDirectory.
                        if (!Directory.Exists(value))
                        {
                            Logger.Instance.Error(ClassName, "WorkingDir", "AppLaunchParams: workingDir=" + value + " is not a valid directory");
                        }
                        else 
                        {
                            m_WorkingDir = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Json.NET builds instances through this constructor, so deserialized values pass through
        /// the same setter checks.
        /// </summary>
        [JsonConstructor]
        public AppLaunchParams(string appName, string appType, string execStr, string initFile, string args, string workingDir)
        {
            // AppType must be assigned before ExecStr, InitFile and WorkingDir, because their
            // setters read it.
            AppType = appType;
            ExecStr = execStr;
            InitFile = initFile;
            WorkingDir = workingDir;
            AppName = appName;
            Args = args;
        }

        /// <summary>
        /// Shorter overloads pass null for the omitted values, and those setters turn null into
        /// null fields.
        /// </summary>
        public AppLaunchParams(string appName, string appType, string execStr)
            : this(appName, appType, execStr, null, null, null)
        {
        }

        public AppLaunchParams(string appName, string appType, string execStr, string args)
            : this(appName, appType, execStr, null, args, null)
        {
        }

        //mainly for debug
        public override string ToString()
        {
            string str = "";
            str = str + AppType + " app";
            str = str + (!string.IsNullOrEmpty(AppName) ? "AppName=" + AppName + ", " : "AppName=\"\", ");
            str = str + "ExecStr = " + ExecStr + ", ";
            str = str + (!string.IsNullOrEmpty(InitFile) ? "InitFile=" + InitFile + ", " : "");
            str = str + (!string.IsNullOrEmpty(Args) ? "Args=" + Args + ", " : "");
            str = str + (!string.IsNullOrEmpty(WorkingDir) ? "WorkingDir=" + WorkingDir + ", " : "");

            return str;
        }
    }
}
