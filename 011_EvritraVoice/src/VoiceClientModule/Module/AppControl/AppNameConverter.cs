/*
 * Resolves app names used by voice commands through fixed lookup tables, filled once in the
 * private constructor of a lazily created singleton. One table maps names to installed-program
 * names, and another normalizes spoken keywords. A third maps a short phrase to a vendor app name,
 * and a list holds names for the uninstall white list. Callers reach the tables only through
 * Instance, and the getters return the live collections rather than copies.
 */
namespace Evritra.Voice.VoiceClientModule.Module.AppControl
{
    using System;
    using System.Collections.Generic;

    internal class AppNameConverter
    {
        static private string ClassName = typeof(AppNameConverter).Name;
        static private AppNameConverter _sInstance = null;
        static private object _sLock = new object();

        /// <summary>
        /// Several keys may share one value: the last two entries added below both map to the same
        /// target.
        /// </summary>
        private Dictionary<string, string> _win32Name = new Dictionary<string, string>();
        /// <summary>
        /// Nested phrases such as the three remote desktop keys map to one target, so a shorter
        /// utterance still resolves.
        /// </summary>
        private Dictionary<string, string> _inputKeywordsHash = new Dictionary<string, string>();
        private List<string> _uninstallAppWhiteList = new List<string>();
        private Dictionary<string, string> _lenoveSoftsHash = new Dictionary<string, string>();

        /// <summary>
        /// Each Initial method uses Add, so a repeated key throws ArgumentException and the
        /// singleton is never built.
        /// </summary>
        private AppNameConverter()
        {
            InitialWin32NameDictionary();
            InitialInputKeyword();
            InitialUninstallAppWhiteList();
            InitialEvritraSofts();
        }

        static public AppNameConverter Instance
        {
            get
            {
                if (null == _sInstance)
                {
                    lock (_sLock)
                    {
                        // Rechecked under the lock so that two threads that both saw null in the
                        // outer check build only one instance.
                        if (null == _sInstance)
                        {
                            _sInstance = new AppNameConverter();
                        }
                    }
                }
                return _sInstance;
            }
        }

        private void InitialWin32NameDictionary()
        {
            _win32Name.Add("谷歌浏览器", "Google Chrome");
            _win32Name.Add("傲云游浏览器", "遨游5");
            _win32Name.Add("火狐浏览器", "Firefox");
            _win32Name.Add("YY歪歪语音", "YY语音");
            _win32Name.Add("硕鼠FLV视频", "硕鼠 Nano");
            _win32Name.Add("百度影音浏览器", "百度影音");
            _win32Name.Add("迅雷看看播放器", "迅雷影音");
            _win32Name.Add("爱奇艺视频", "爱奇艺");
            _win32Name.Add("2345好压", "好压");
            _win32Name.Add("印象笔记", "Evernote");
            _win32Name.Add("微信", "WeChat");
            _win32Name.Add("微信电脑版", "WeChat");
        }

        private void InitialInputKeyword()
        {
            _inputKeywordsHash.Add("ie", "Internet Explorer");
            _inputKeywordsHash.Add("internet", "Internet Explorer");
            _inputKeywordsHash.Add("记事本", "notepad");
            _inputKeywordsHash.Add("截图工具", "Snipping Tool");
            _inputKeywordsHash.Add("画图", "Paint");
            _inputKeywordsHash.Add("媒体播放器", "Windows Media Player");
            _inputKeywordsHash.Add("远程桌面连接", "Remote Desktop Connection");
            _inputKeywordsHash.Add("远程桌面", "Remote Desktop Connection");
            _inputKeywordsHash.Add("远程", "Remote Desktop Connection");
            _inputKeywordsHash.Add("写字板", "Wordpad");
            _inputKeywordsHash.Add("数学输入面板", "Math Input Panel");
            _inputKeywordsHash.Add("资源监视器", "Resource Monitor");
            _inputKeywordsHash.Add("性能监视器", "Performance Monitor");
            _inputKeywordsHash.Add("磁盘清理", "Disk Cleanup");
            _inputKeywordsHash.Add("放大镜", "magnify");
            _inputKeywordsHash.Add("世界时钟", "闹钟和时钟");
            _inputKeywordsHash.Add("计时器", "闹钟和时钟");
            _inputKeywordsHash.Add("秒表", "闹钟和时钟");
            _inputKeywordsHash.Add("微软商店", "Microsoft Store");
        }

        private void InitialUninstallAppWhiteList()
        {
            _uninstallAppWhiteList.Add("联想电脑管家");
            _uninstallAppWhiteList.Add("联想电脑管家（原厂服务和官方驱动）");
            _uninstallAppWhiteList.Add("智慧联想");
        }

        private void InitialEvritraSofts()
        {
            _lenoveSoftsHash.Add("电脑管家", "联想电脑管家");
        }

        /// <summary>
        /// Returns null when the name is absent, unlike InputKeywordStandardize, which echoes its
        /// input; a null appName makes ContainsKey throw.
        /// </summary>
        public string TryToGetEvritraSoft(string appName)
        {
            if (_lenoveSoftsHash.ContainsKey(appName))
            {
                return _lenoveSoftsHash[appName];
            }
            return null;
        }

        /// <summary>
        /// Returns the field itself, so edits by a caller change the table for every user of the
        /// singleton.
        /// </summary>
        public Dictionary<string, string> GetWin32NameDictionary()
        {
            return _win32Name;
        }

        /// <summary>
        /// Lookup uses the default case-sensitive comparer: "ie" returns "Internet Explorer", while
        /// "IE" misses and comes back unchanged.
        /// </summary>
        public string InputKeywordStandardize(string keyword)
        {
            if (_inputKeywordsHash.ContainsKey(keyword))
            {
                return _inputKeywordsHash[keyword];
            }
            return keyword;
        }

        public List<string> GetUnintallAppWhiteList()
        {
            return _uninstallAppWhiteList;
        }
    }
}
