/*
 * Wraps a native tracking library, ludp.dll, through P/Invoke and exposes it through one lazily
 * created instance. The private constructor builds the library's configuration from the executing
 * assembly's version and initializes the library. It then reads the upload switch from client
 * configuration and a product channel from the registry. Both Track overloads return early when
 * IsEnable is false. Otherwise they prepend a "channel" pair, copy each key and value into BSTRs,
 * lay the pairs out in one unmanaged array and call trackEvent2 with the packed version number.
 * The finalizer calls Finish(true).
 */
using Evritra.Voice.Common.LUDP;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Evritra.Voice.Common.LUDP
{
    public partial class LudpWapper
    {
        /// <summary>
        /// Packed assembly version that every Track call sends as the numeric event value; the
        /// constructor sets it.
        /// </summary>
        private int _label = 0;
        /// <summary>
        /// The single shared instance; only the Instance getter assigns it, under _slock.
        /// </summary>
        private static LudpWapper _sInstance = null;

        //初始化 LUDP 并返回 结果，需先初始化后调用TrackEvent
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "initialize")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int Initialize(System.IntPtr hWnd,
            [MarshalAs(UnmanagedType.BStr)] string sAppToken, [MarshalAs(UnmanagedType.BStr)] string sAppVersionName ="", uint sAppVersionCode=1, 
            [MarshalAs(UnmanagedType.BStr)] string sCacheDir ="", [MarshalAs(UnmanagedType.BStr)] string sChannel = "PRELOAD",
            [MarshalAs(UnmanagedType.BStr)] string sProxyServer = "", bool bCustomProxy=false,
            int iLogLevel=2,uint CacheMaxSize=0);

        /// <summary>
        /// Private variant of initialization that takes a pointer to an unmanaged LUDP_CONFIG
        /// block, which the constructor builds and passes in.
        /// </summary>
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "initialize2")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        static extern int initialize2(System.IntPtr hWnd, System.IntPtr config);

        //page 事件, iPairCount需与传入的键值对数相同，否则会导致异常
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "trackEvent2")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        private static extern int TrackEvent2([MarshalAs(UnmanagedType.BStr)] string sCategory, [MarshalAs(UnmanagedType.BStr)] string sAction,
            [MarshalAs(UnmanagedType.BStr)] string sLabel, int iValue, int iPairCount, IntPtr pPairs);
        //Event + 回调
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "trackEventWithCallback")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        private static extern int trackEventWithCallback([MarshalAs(UnmanagedType.BStr)] string sCategory, 
            [MarshalAs(UnmanagedType.BStr)] string sAction, [MarshalAs(UnmanagedType.BStr)] string sLabel, 
            int iValue,  int iPairCount,IntPtr pPairs, TRACKEVENT_CALLBACK listener);

        //Track是否已经初始化
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "isTrackerInitialized")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern bool IsTrackerInitialized();

        //关闭上报日志功能
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "disableTrack")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int DisableTrack();

        //启用上报日志功能
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "enableTrack")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int EnableTrack();

        //调用该方法后启动统计窗口了, 这个最好由核心提供
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "trackWindowOntop")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int TrackWindowOntop([MarshalAs(UnmanagedType.BStr)] string sWinName);
        //跟踪结束了, 这个最好由核心提供
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "trackWindowBackstage")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int TrackWindowBackstage([MarshalAs(UnmanagedType.BStr)] string sWinName);

        //用户操作, 暂时只用于记录用户操作的页面名
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "trackUserAction")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int TrackUserAction([MarshalAs(UnmanagedType.BStr)] string sUserAction, [MarshalAs(UnmanagedType.BStr)] string sPageName);


        //账号在线
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "trackAppStart")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int TrackAppStart();

        //账号离线
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "trackAppStop")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int TrackAppStop();

        //Track线程执行结束. sync=true, 表示. 会等待所有任务都完成.
        [DllImport("ludp.dll", CharSet = CharSet.Unicode, EntryPoint = "finish")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.UseDllDirectoryForDependencies)]
        public static extern int Finish(bool sync = true);


        /// <summary>
        /// Lazily creates the instance with double-checked locking, so the native library is
        /// initialized on first access rather than at type load.
        /// </summary>
        public static LudpWapper Instance
        {
            get
            {
                // Lock-free fast path, taken once the instance exists.
                if (_sInstance == null)
                {
                    lock (_slock)
                    {
                        // Checked again inside the lock so that two threads racing on first access
                        // create only one instance and initialize the library only once.
                        if (_sInstance == null)
                        {
                            _sInstance = new LudpWapper();
                        }
                    }
                }
                return _sInstance;
            }
        }

        /// <summary>
        /// Value of the "channel" pair sent with each Track call; stays empty unless the registry
        /// holds a non-empty string.
        /// </summary>
        string _productChannel = "";
        LudpWapper()
        {
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            // Major, Minor and Build are packed into decimal digit groups, with Minor and Build
            // taking three digits each; for example, version 2.3.45 gives 2*1000000 + 3*1000 + 45
            // = 2003045.
            _label = ver.Major*1000000+ver.Minor*1000+ver.Build;

            LUDP_CONFIG config = new LUDP_CONFIG();
            config.AppToken = "YOUR_APP_TOKEN";
            // For version 2.3.45 the version name is "2.3" and the version code is 45; the
            // revision part is not used.
            config.AppVersionName = string.Format("{0}.{1}",ver.Major,ver.Minor);
            config.AppVersionCode = (uint)ver.Build;
            // Cache path under the machine-wide application data folder, ending in a backslash.
            config.CacheDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Evritra\QUATAVIK\ludp\";
            config.CustomProxy = false;
            config.LogLevel = 2;
            config.CacheMaxSize = 0;


            // The struct is copied into a freshly allocated unmanaged block because initialize2
            // takes a raw pointer; false is passed since the block holds no earlier structure
            // whose fields would need freeing.
            System.IntPtr pConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(LUDP_CONFIG)));
            Marshal.StructureToPtr(config, pConfig, false);
            initialize2(System.IntPtr.Zero, pConfig);
            // DestroyStructure releases memory owned by the marshaled fields before the block
            // itself is freed, so neither the pointer nor anything it references stays valid after
            // initialize2 returns.
            Marshal.DestroyStructure(pConfig, typeof(LUDP_CONFIG));
            Marshal.FreeHGlobal(pConfig);

            // Sets IsEnable from client configuration, so tracking stays off until the
            // user-experience setting reads "true".
            RefreshBigDataStatus();
           
            // Opened read-only under HKLM; a missing key leaves the channel empty.
            var reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\quatavik", false);
            if( reg != null)
            {
                // The "as string" cast yields null for non-string registry values such as DWORDs,
                // so only string values are used.
                var channel = reg.GetValue("ProductChannel") as string;
                if (!string.IsNullOrEmpty(channel))
                {
                    _productChannel = channel;
                }
            }
        }

        /// <summary>
        /// Runs on the finalizer thread; Finish(true) waits for pending native tasks, so
        /// finalization may block.
        /// </summary>
        ~LudpWapper()
        {
            Finish(true);
        }

        /**
        * Track by ludp
        * param sCategory e.g. page/event
        * param sAction e.g. page name or event name
        * param listParams the key/value pairs which will be attached to the track item
        */
        public int Track(string sCategory, string sAction, List<Tuple<string,string>> listParams)
        {
            // With tracking disabled the native library is never called and the method returns 0.
            if (!IsEnable)
            {
                return 0;
            }

            int ret = 0;
            try
            {
                // Insert changes the caller's list: the channel pair becomes element 0, and
                // reusing the same list adds another channel pair on each call. A null list throws
                // here and ends in the catch block, which returns 0.
                listParams.Insert(0, new Tuple<string, string>("channel", _productChannel));
                int count = listParams.Count;
                ParamPair[] pairs = new ParamPair[count];
                for (int i = 0; i < count; i++)
                {
                    System.IntPtr key = (System.IntPtr)Marshal.StringToBSTR(listParams[i].Item1);
                    // A null value is sent as an empty string.
                    System.IntPtr value = (System.IntPtr)Marshal.StringToBSTR(listParams[i].Item2?? "");
                    pairs[i].Key = key;
                    pairs[i].Value = value;

                };
                // One contiguous block of count ParamPair structs; element i starts at i *
                // SizeOf(ParamPair) bytes from the base.
                IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ParamPair)) * count);
                for (int i = 0; i < count; i++)
                {
                    IntPtr temp = new IntPtr(intPtr.ToInt64() + Marshal.SizeOf(typeof(ParamPair)) * i);
                    Marshal.StructureToPtr(pairs[i], temp, true);
                }
                // The label is always the literal "version" and the value is the packed version;
                // count includes the inserted channel pair, so it matches the number of pairs
                // written.
                ret = TrackEvent2(sCategory, sAction, "version", _label, count, intPtr);
                Marshal.FreeHGlobal(intPtr);
            }
            catch (Exception ex)
            {
                // Only the message is logged; ret stays 0, so callers see the same result as when
                // tracking is disabled.
                Logger.Instance.Error("LudpWapper", "Track", "Track-1 exception is {0}.", ex.Message);
            }
            return ret;
        }

        //发送事件
        public int Track(string sCategory, string sAction, Tuple<string,string> param)
        {
            if (!IsEnable)
            {
                return 0;
            }

            int ret = 0;
            try
            {
                // Always exactly two pairs: the channel pair first, then the caller's pair. Null
                // key or value becomes the literal string "null", unlike the list overload, which
                // sends empty strings for null values.
                ParamPair[] pairs = new ParamPair[2];
                pairs[0].Key = (System.IntPtr)Marshal.StringToBSTR("channel");
                pairs[0].Value = (System.IntPtr)Marshal.StringToBSTR(_productChannel);
                if (param.Item1 == null)
                {
                    pairs[1].Key = (System.IntPtr)Marshal.StringToBSTR("null");
                }
                else
                {
                    pairs[1].Key = (System.IntPtr)Marshal.StringToBSTR(param.Item1);
                }
                if(param.Item2 == null)
                {
                    pairs[1].Value = (System.IntPtr)Marshal.StringToBSTR("null");
                }
                else
                {
                    pairs[1].Value = (System.IntPtr)Marshal.StringToBSTR(param.Item2);
                }
                IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ParamPair)) * 2);
                for (int i = 0; i < 2; i++)
                {
                    IntPtr temp = new IntPtr(intPtr.ToInt64() + Marshal.SizeOf(typeof(ParamPair)) * i);
                    Marshal.StructureToPtr(pairs[i], temp, true);
                }
                // The count of 2 matches the two pairs written above.
                ret = TrackEvent2(sCategory, sAction, "version", _label, 2, intPtr);
                Marshal.FreeHGlobal(intPtr);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("LudpWapper", "Track", "Track-2 exception is {0}.", ex.Message);
            }
            return ret;
        }

        //发送事件+结束的回调
        public static int TrackEventWithCallback(string sCategory, string sAction, string sLabel,
            int iValue, List<Tuple<string,string>> listParams, TRACKEVENT_CALLBACK listener)
        {
            // Unlike Track, this static method ignores IsEnable, adds no channel pair and has no
            // try block, so exceptions reach the caller; null values are passed to StringToBSTR
            // unchanged.
            int count = listParams.Count;
            //注意: 通过非托管过去的指针, 必须都是全局内存分配的指针, 即: BSTR, 而不能是本地的
            ParamPair[] pairs = new ParamPair[count];
            for (int i = 0; i < count; i++)
            {
                System.IntPtr key = (System.IntPtr)Marshal.StringToBSTR(listParams[i].Item1);
                System.IntPtr value = (System.IntPtr)Marshal.StringToBSTR(listParams[i].Item2);
                pairs[i].Key = key;
                pairs[i].Value = value;

            };
            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ParamPair)) * count);
            for (int i = 0; i < count; i++)
            {
                IntPtr temp = new IntPtr(intPtr.ToInt64() + Marshal.SizeOf(typeof(ParamPair)) * i);
                Marshal.StructureToPtr(pairs[i], temp, true);
            }

            // The caller chooses the label and value here, rather than the fixed "version" label
            // and packed version used by Track.
            int ret = trackEventWithCallback(sCategory, sAction, sLabel, iValue, count, intPtr, listener);
            Marshal.FreeHGlobal(intPtr);
            return ret;
        }

        public void RefreshBigDataStatus()
        {
            // Reads the "UserExperiencePlan" entry of the "setting" section, with null as the
            // default when it is absent.
            var serve = ClientConfigManager.Instance.Read("setting","UserExperiencePlan",null);

            // Only a case-insensitive "true" enables tracking; for example, "TRUE" enables it,
            // while "1", an empty value or a missing entry disables it.
            if(!string.IsNullOrEmpty(serve) && serve.Equals("true",StringComparison.InvariantCultureIgnoreCase))
             {
                IsEnable = true;
             }
            else
            {
                IsEnable= false;
            }

            Logger.Instance.Info("LudpWapper", "RefreshUploadSwitch", 
                string.Format("get participation key return {0}, IsEnable {1}", serve, IsEnable));
        }

       
        /// <summary>
        /// Gates both Track overloads; it can be set directly or recomputed through
        /// RefreshBigDataStatus.
        /// </summary>
        public bool IsEnable { set; get; }
        /// <summary>
        /// Lock object used only by the Instance getter.
        /// </summary>
        private static object _slock = new object();
    }
}
