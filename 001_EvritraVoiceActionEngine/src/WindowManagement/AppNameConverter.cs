/*
 * A lazily created singleton that holds four fixed lookup tables for app names: alternate names to
 * catalogue names, spoken keywords to standard app names, an uninstall whitelist, and one short
 * alias for a vendor utility. The private constructor fills every table once, and nothing in this
 * class changes them afterwards. Depending on the method, a lookup returns the mapped value, the
 * input unchanged, or null. The getters hand out the live collections.
 */
using Evritra.Voice.Common;
using System.Collections.Generic;

namespace Evritra.Voice.ActionEngine.WindowManagement
{
    //AppNameConverter helps to modify the actionZero data and give it more freedom of editing without changing the actual dataModels
    public class AppNameConverter
    {
        private static string ClassName = typeof(AppNameConverter).Name;
        private static AppNameConverter _sInstance;
        private static object _sLock = new object();

        /// <summary>
        /// Maps a spoken or alternate name to another display name, which may be English or local.
        /// Two different keys map to the same value.
        /// </summary>
        Dictionary<string, string> _win32Name = new Dictionary<string, string>();
        Dictionary<string, string> _inputKeywordsHash = new Dictionary<string, string>();
        List<string> _uninstallAppWhiteList = new List<string>();
        Dictionary<string, string> _lenoveSoftsHash = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary.Add throws on a repeated key. A duplicate entry in any Initial method would
        /// therefore make the constructor throw, and with it Instance.
        /// </summary>
        private AppNameConverter() {
            InitialWin32NameDictionary();
            InitialInputKeyword();
            InitialUninstallAppWhiteList();
            InitialEvritraSofts();
        }

        public static AppNameConverter Instance
        {
            get
            {
                // Double-checked locking. The outer test avoids taking the lock once the instance
                // exists; the inner test stops two threads that both saw null from each building
                // an instance.
                if (_sInstance == null)
                {
                    lock (_sLock)
                    {
                        if (_sInstance == null)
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
            _win32Name.Add("微信","WeChat");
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

        private void InitialUninstallAppWhiteList() {
            _uninstallAppWhiteList.Add("联想电脑管家");
            _uninstallAppWhiteList.Add("联想电脑管家（原厂服务和官方驱动）");
            _uninstallAppWhiteList.Add("智慧联想");
        }

        private void InitialEvritraSofts() {
            _lenoveSoftsHash.Add("电脑管家", "联想电脑管家");
        }

        public string TryToGetEvritraSoft(string appName) {
            // Returns null when there is no alias, unlike InputKeywordStandardize. The lookup is
            // exact and case-sensitive.
            if (_lenoveSoftsHash.ContainsKey(appName))
            {
                return _lenoveSoftsHash[appName];
            }
            return null;
        }

        /// <summary>
        /// Returns the live dictionary, so a caller that edits it changes what every other user of
        /// Instance sees.
        /// </summary>
        public Dictionary<string, string> GetWin32NameDictionary() {
            return _win32Name;
        }

        /// <summary>
        /// Unknown keywords come back unchanged. "ie" gives "Internet Explorer", but "IE" stays
        /// "IE" because the default comparer is case-sensitive. A null keyword makes ContainsKey
        /// throw ArgumentNullException.
        /// </summary>
        public string InputKeywordStandardize(string keyword) {
            if (_inputKeywordsHash.ContainsKey(keyword))
            {
                return _inputKeywordsHash[keyword];
            }

            return keyword;
        }

        /// <summary>
        /// Returns the live list of names, so edits by a caller are shared with every other user of
        /// Instance.
        /// </summary>
        public List<string> GetUnintallAppWhiteList() {
            return _uninstallAppWhiteList;
        }
    }
}
