/*
 * Shows details of a UWP app before it is uninstalled and lets the view close the panel. The view
 * model subscribes to the uninstall event of VoiceClientModuleController. On each event the
 * handler first asks the view to hide, then fills the name, icon, version, publisher and install
 * location, remembers the item and asks the view to show it. The icon comes from an app-list image
 * found beside the splash image. The package details come from three PowerShell Get-AppxPackage
 * queries keyed by the name taken from the package family name. The view receives its instructions
 * only through ViewModelEvent.
 */
using Evritra.Voice.Common;
using Evritra.Voice.DataModels;
using Evritra.Voice.VoiceClientModule;
using Evritra.Voice.VoiceViewModel.Model;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Evritra.Voice.VoiceViewModel.ViewModel
{
    public class UWPUninstallViewModel : ViewModelBase
    {
        private static string ClassName = typeof(UWPUninstallViewModel).Name;

        #region field element

        /// <summary>
        /// Item from the last event that was handled without error; reset to null when handling an
        /// event throws.
        /// </summary>
        private UninstallAppItem _current = null;
        #endregion

        #region Element
        private string _actualAppName;
        public string ActualAppName
        {
            get { return _actualAppName; }
            set
            {
                _actualAppName = value;
                OnPropertyChanged("ActualAppName");
            }
        }

        private string _installTime;
        public string InstallTime
        {
            get { return _installTime; }
            set
            {
                _installTime = value;
                OnPropertyChanged("InstallTime");
            }
        }

        private string _publisher;
        public string Publisher
        {
            get { return _publisher; }
            set
            {
                _publisher = value;
                OnPropertyChanged("Publisher");
            }
        }

        private string _version;
        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged("Version");
            }
        }

        private string _installLocation;
        public string InstallLocation
        {
            get { return _installLocation; }
            set
            {
                _installLocation = value;
                OnPropertyChanged("InstallLocation");
            }
        }

        /// <summary>
        /// Path of the image the view shows; null when no image path is known.
        /// </summary>
        private string _icon;
        public string Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                OnPropertyChanged("Icon");
            }
        }

        private DelegateCommand _closeCommand;
        public DelegateCommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                _closeCommand = value;
                OnPropertyChanged("CloseCommand");
            }
        }

        private DelegateCommand _cancelCommand;
        public DelegateCommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                _cancelCommand = value;
                OnPropertyChanged("CancelCommand");
            }
        }

        private DelegateCommand _uninstallCommand;
        public DelegateCommand UninstallCommand
        {
            get { return _uninstallCommand; }
            set
            {
                _uninstallCommand = value;
                OnPropertyChanged("UninstallCommand");
            }
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Carries Hide and Show requests to the view; a Show request also carries the uninstall
        /// item in Args.
        /// </summary>
        public EventHandler<UWPUninstallViewModelEventArgs> ViewModelEvent;
        #endregion

        public UWPUninstallViewModel() 
        {
            CloseCommand = new DelegateCommand(OnCloseExecute, CanCloseExecute);
            CancelCommand = new DelegateCommand(OnCancelExecute, CanCancelExecute);
            UninstallCommand = new DelegateCommand(OnUninstallExecute,CanUninstallExecute);

            // Removing before adding keeps this instance's handler attached once to the
            // controller's singleton event. From then on the controller holds a reference to this
            // view model.
            VoiceClientModuleController.Instance.UninstallEvent_UWP -= Instance_UninstallEvent_UWP;
            VoiceClientModuleController.Instance.UninstallEvent_UWP += Instance_UninstallEvent_UWP;
        }

        #region EventHandler
        private void Instance_UninstallEvent_UWP(object sender, UninstallAppItem item)
        {
            try
            {
                // Null items are ignored without raising Hide or Show.
                if (item == null)
                    return;

                // Hide is raised before the new values are assigned and Show only after all of
                // them, so the view never shows a half-updated panel.
                ViewModelEvent?.Invoke(this, new UWPUninstallViewModelEventArgs() { Type = UWPUninstallViewModelEventType.Hide }); // Ensure UI Window is Display correctly
                ActualAppName = item.ActualAppName;

                // try to get UWPAppListImage
                var appListImage = TryToGetUWPAppListImage(item.ActualImage);
                // Prefers the app-list image found next to the splash image and otherwise falls
                // back to the path the item supplied; an empty result is then turned into null.
                if (appListImage != null)
                {
                    Icon = appListImage.FullName;
                }
                else
                {
                    Icon = item.ActualImage;
                }
                if(Icon == "")
                {
                    Icon = null;
                }
                // When the details query returns null, the previous Version, Publisher and
                // InstallLocation stay in place and PackageItem is not set.
                var pItem = GetDetailInfo(item);
                if (pItem != null)
                {
                    item.PackageItem = pItem;
                    Version = pItem.Version;
                    Publisher = pItem.Publisher;
                    InstallLocation = pItem.InstallLocation;
                }

                // _current is set just before Show, so after a successful event it names the item
                // being displayed.
                _current = item;
                ViewModelEvent?.Invoke(this, new UWPUninstallViewModelEventArgs() { Type = UWPUninstallViewModelEventType.Show, Args = item });
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "Instance_UninstallEvent_UWP", "Exception={0}", new object[] { ex.Message });
                _current = null;
            }
        }
        #endregion

        #region Element command response
        /// <summary>
        /// Close, cancel and uninstall each raise the same Hide request.
        /// </summary>
        private void OnCloseExecute(object obj)
        {
            ViewModelEvent?.Invoke(this, new UWPUninstallViewModelEventArgs() { Type = UWPUninstallViewModelEventType.Hide });
        }

        private void OnCancelExecute(object obj)
        {
            ViewModelEvent?.Invoke(this, new UWPUninstallViewModelEventArgs() { Type = UWPUninstallViewModelEventType.Hide });
        }

        private void OnUninstallExecute(object obj)
        {
            ViewModelEvent?.Invoke(this, new UWPUninstallViewModelEventArgs() { Type = UWPUninstallViewModelEventType.Hide });
        }

        /// <summary>
        /// All three can-execute checks return true.
        /// </summary>
        private bool CanCloseExecute(object obj)
        {
            return true;
        }

        private bool CanCancelExecute(object obj)
        {
            return true;
        }

        private bool CanUninstallExecute(object obj)
        {
            return true;
        }

        #endregion

        #region Util
        /// <summary>
        /// Returns null when the item is null, when its family name has no underscore (Substring
        /// gets -1 and throws, which is caught below), when the name fails the character check, or
        /// when any other exception occurs. Otherwise it returns an item holding whatever text the
        /// three queries produced.
        /// </summary>
        private UWPAppxPackageItem GetDetailInfo(UninstallAppItem uninstallAppItem)
        {
            Logger.Instance.Info(ClassName, "GetDetailInfo", "Start");
            var item = new UWPAppxPackageItem();

            try
            {
                if (uninstallAppItem == null)
                    return null;
                // The package name is the family name up to the first underscore; for example,
                // "Contoso.Notes_abc123" gives "Contoso.Notes".
                var packName = uninstallAppItem.PackageFamilyName.Substring(0, uninstallAppItem.PackageFamilyName.IndexOf("_"));
                // Only letters, digits, dots and hyphens may reach the command lines below, where
                // the name sits inside double quotes. An empty name also passes this pattern.
                if (!System.Text.RegularExpressions.Regex.IsMatch(packName, @"^[A-Za-z0-9.\-]*$"))
                    return null;

                // UWP Version
                var version = "";
                // Each query runs a separate PowerShell command line and writes its output into
                // the ref string. Only the publisher query's success flag is checked.
                var bGetVersionRes = NativeHelper.CommandLineExcute(string.Format("PowerShell (Get-AppxPackage -Name \"{0}\").Version", packName), ref version);

                // UWP Publisher
                var publisher = "";
                var bGetPublisherRes = NativeHelper.CommandLineExcute(string.Format("PowerShell (Get-AppxPackage -Name \"{0}\").Publisher", packName), ref publisher);
                // The publisher is a distinguished name, and only its CN value is kept. Example:
                // "CN=Foo, O=Bar" gives stPos 0 and enPos 6, so Substring(3, 3) yields "Foo". The
                // length enPos - 3 is correct because StartsWith makes stPos 0. "CN=Foo" has no
                // comma, so enPos is -1 and the else branch yields "Foo".
                if (bGetPublisherRes && !string.IsNullOrEmpty(publisher) && publisher.StartsWith("CN="))
                {
                    var stPos = publisher.IndexOf("CN=");
                    var enPos = publisher.IndexOf(",");
                    if(stPos < enPos)
                    {
                        publisher = publisher.Substring(stPos + "CN=".Length, enPos - "CN=".Length);

                    }else{
                        publisher = publisher.Substring(stPos + "CN=".Length);
                    }
                }

                // UWP InstallLocation
                var instLocation = "";
                var bInstallLocation = NativeHelper.CommandLineExcute(string.Format("PowerShell (Get-AppxPackage -Name \"{0}\").InstallLocation", packName), ref instLocation);

                item.Name = packName;
                item.Publisher = publisher;
                item.Version = version;
                item.InstallLocation = instLocation;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ClassName, "GetDetailInfo", "Exception occur, Message is: {0}", new object[] { ex.Message });
                return null;
            }
            Logger.Instance.Info(ClassName, "GetDetailInfo", "End");
            return item;
        }



        /// <summary>
        /// Looks for an app-list image beside the splash image. For "C:\App\Images\LogoSplash.png"
        /// the prefix is "Logo", and the first file in the folder whose name starts with
        /// "LogoAppList" is returned. A name without "Splash", an empty prefix (as in
        /// "SplashScreen.png"), no match, or a null or invalid path all give null.
        /// </summary>
        private FileInfo TryToGetUWPAppListImage(string splashScreenImageFullName)
        {
            Logger.Instance.Info(ClassName, "TryToGetUWPAppListImage", "Start, splashScreenImageFullName={0}", new object[] { splashScreenImageFullName });

            FileInfo ret = null;
            try
            {
                var splashScreenFileInfo = new FileInfo(splashScreenImageFullName);
                var directoryInfo = splashScreenFileInfo.Directory;
                var splashScreenImageName = splashScreenFileInfo.Name;
                // Contains and IndexOf here are case-sensitive, so a lower-case "splash" is not
                // matched.
                if(splashScreenImageName.Contains("Splash"))
                {
                    var pretendImageName = splashScreenImageName.Substring(0, splashScreenImageName.IndexOf("Splash"));
                    if(!string.IsNullOrEmpty(pretendImageName))
                    {
                        var appListImageName = pretendImageName + "AppList";
                        // GetFiles does not guarantee an order, so when several files match, any
                        // one of them may be chosen.
                        var files = directoryInfo.GetFiles();
                        foreach(var file in files)
                        {
                            if(file.Name.StartsWith(appListImageName))
                            {
                                ret = file;
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(ClassName, "TryToGetUWPAppListImage", "Exception occur, Message is: {0}", new object[] { ex.Message });
            }

            Logger.Instance.Info(ClassName, "TryToGetUWPAppListImage", "End");
            return ret;
        }
        #endregion
    }
}
