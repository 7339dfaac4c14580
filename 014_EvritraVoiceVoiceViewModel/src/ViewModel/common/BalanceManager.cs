/*
 * Keeps the signed-in account's balance data and drives the no-balance prompt and the purchase
 * flow. A one-minute dispatcher timer and GetAvailableTimeAsync both fetch account JSON.
 * ParseAccountInfo rebuilds BalanceServiceList from it, UpdateAccountAndBalValue copies the first
 * entry into CurrentAccount and Activities, and PopUpBalanceReminder posts the reminder step to
 * the UI dispatcher. The showReminder flag given to GetAvailableTimeAsync is stored and reused by
 * later timer ticks. One instance is created lazily behind _sLock, which the reminder step also
 * locks.
 */
using Evritra.Voice.Common;
using PresenterDisplay = Evritra.Voice.Localization.PresenterDisplay;
using Evritra.Voice.VoiceViewModel.Base;
using Evritra.Voice.VoiceViewModel.Common;
using Evritra.Voice.VoiceViewModel.EvritraID;
using Evritra.Voice.VoiceViewModel.Model;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Evritra.Voice.VoiceViewModel.ViewModel.common
{
    public class BalanceManager
    {
        #region "Singleton"
        /// <summary>
        /// Because of the scheme prefix, Process.Start hands the address to whatever handler is
        /// registered for that scheme.
        /// </summary>
        public const string PurchageUrl = @"microsoft-edge:https://shop.example/goods/goodscallbackinfo/PRODUCT_ID_PLACEHOLDER";
        /// <summary>
        /// Created in the field initializer, so it belongs to the dispatcher of the thread that
        /// first reads Instance. It ticks only after StartBalanceTimer is called.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        private static object _sLock = new object();
        private IList<BalanceServiceInfo> _balanceServiceList;
        #endregion
        #region Properties

        public IList<BalanceServiceInfo> BalanceServiceList { get => _balanceServiceList; set => _balanceServiceList = value; }
        #endregion

        public BalanceServiceInfo CurrentAccount = null;//存储当前账户信息
        public bool HasShowedBalanceReminder_5_minutes = false;
        public bool HasShowedBalanceReminder_0_minute = false;
        public string Activities = "";
        private BalanceManager()
        {
            _timer.Interval = TimeSpan.FromMinutes(1);
            _timer.Tick += _timer_Tick;
        }
        /// <summary>
        /// Holds the last value given to GetAvailableTimeAsync. It starts true, so ticks before any
        /// such call pass true to the reminder step.
        /// </summary>
        private bool _needToShowReminder = true;
        /// <summary>
        /// As an async void event handler, nothing awaits this method, so every exception is caught
        /// and logged here.
        /// </summary>
        private async void _timer_Tick(object sender, EventArgs e)
        {
            try
            {
                Logger.Instance.Info("BalanceManager", "_timer_Tick", "Begin");
                ParseAccountInfo(await CuiRequestAgent.GetAccountInformation());
                UpdateAccountAndBalValue();
                PopUpBalanceReminder(_needToShowReminder, CurrentAccount?.Description);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("BalanceManager", "_timer_Tick", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("BalanceManager", "_timer_Tick", "End");
        }
        public void StartBalanceTimer()
        {
            // Guarded so that repeated calls leave an already running timer as it is.
            if (!_timer.IsEnabled)
            {
                _timer.Start();
            }
        }
        public void StopGetBalanceTimer()
        {
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
        }
        public async Task GetAvailableTimeAsync(bool showReminder = true)
        {
            try
            {
                Logger.Instance.Info("BalanceManager", "GetAvailableTime", "Begin");
                // Stored before the VSI check, so later timer ticks use this flag even when this
                // call skips the fetch.
                _needToShowReminder = showReminder;
                // When IsVsiAvailable is false, nothing is fetched and the current data stays as
                // it is.
                if (ViewModelManager.Instance.SettingViewModelInstance.IsVsiAvailable)
                {
                    ParseAccountInfo(await CuiRequestAgent.GetAccountInformation());
                    UpdateAccountAndBalValue();
                    PopUpBalanceReminder(_needToShowReminder, CurrentAccount?.Description);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("BalanceManager", "GetAvailableTime", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("BalanceManager", "GetAvailableTime", "End");
        }
        public void SetAccountAllBalValue(int allBalValue)
        {
            try
            {
                Logger.Instance.Info("BalanceManager", "SetAccountInfo", "Begin and allbalvalue is {0}", allBalValue);
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("BalanceManager", "SetAccountInfo", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("BalanceManager", "SetAccountInfo", "End");
        }
        private void ParseAccountInfo(string content)
        {
            try
            {
                Logger.Instance.Info("BalanceManager", "ParseAccountInfo", "Begin");
                // The list is emptied before the content is checked, so null or empty content
                // leaves BalanceServiceList empty instead of holding the previous accounts. An
                // existing list object is reused, so anyone holding a reference to it sees the
                // change.
                if (BalanceServiceList != null)
                {
                    BalanceServiceList.Clear();
                }
                else
                {
                    BalanceServiceList = new List<BalanceServiceInfo>();
                }
                if (string.IsNullOrEmpty(content))
                {
                    Logger.Instance.Info("BalanceManager", "ParseAccountInfo", "End for content is null");
                    return;
                }
                // The content must be a JSON array. Each element maps through its JsonProperty
                // names to one BalanceServiceInfo; for example, an array of two objects gives two
                // entries. A parse or conversion error is logged and keeps only the entries added
                // before it.
                var dataArray = JArray.Parse(content);
                if (dataArray != null)
                {
                    foreach (var item in dataArray)
                    {
                        var balanceServiceInfo = item.ToObject<BalanceServiceInfo>();
                        BalanceServiceList.Add(balanceServiceInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("BalanceManager", "ParseAccountInfo", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("BalanceManager", "ParseAccountInfo", "End");
        }

        /// <summary>
        /// Returns whole seconds from now until the parsed end time. An end time one hour ahead
        /// gives 3600, a past time gives a negative count, and an unparseable string gives 0.
        /// </summary>
        private int CaculateDailyBalValue(string endTimeStr)
        {
            int dailyBal = 0;
            try
            {
                Logger.Instance.Info("BalanceManager", "CaculateDailyBalValue", "Begin");
                DateTime endTime = DateTime.Now;
                if (DateTime.TryParse(endTimeStr, out endTime))
                {
                    // The cast drops the fractional seconds, truncating toward zero.
                    dailyBal = (int)endTime.Subtract(DateTime.Now).TotalSeconds;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("BalanceManager", "CaculateDailyBalValue", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("BalanceManager", "CaculateDailyBalValue", "End");
            return dailyBal;
        }
        private void UpdateAccountAndBalValue()
        {
            try
            {
                // With no entries, CurrentAccount and Activities keep their previous values rather
                // than being cleared.
                if (BalanceServiceList == null || BalanceServiceList.Count <= 0)
                {
                    Logger.Instance.Error("BalanceManager", "UpdateAccountAndBalValue", "Return for account infors count is 0");
                    return;
                }
                // Only the first entry becomes the current account; any further entries stay only
                // in the list.
                CurrentAccount = BalanceServiceList[0];
                Activities = CurrentAccount.Activities;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("BalanceManager", "UpdateAccountAndBalValue", "Failed for {0}", ex.Message);
            }
            Logger.Instance.Info("BalanceManager", "UpdateAccountAndBalValue", "End");
        }

        private void PopUpBalanceReminder(bool needShowReminder, string desc = "")
        {
            // BeginInvoke queues the work on the UI thread and returns at once, so the caller
            // continues before the reminder step runs.
            Application.Current.Dispatcher.BeginInvoke(new Action(()=>
            {
                // Takes the same _sLock that the singleton accessor uses.
                lock (_sLock)
                {
                    if (!needShowReminder)
                    {
                        Logger.Instance.Info("BalanceManager", "CheckPromptLastTimeReminder", "End for translate needShowReminder is false.");
                        return;
                    }
                    Logger.Instance.Info("BalanceManager", "CheckPromptLastTimeReminder", "End");
                }
            }));
        }

        public void PromptForNoBalance(ViewType viewType = ViewType.None, Window owner = null)
        {
            // Queued on the UI dispatcher, so the dialog event fires on the UI thread after this
            // method has returned.
            Application.Current.Dispatcher.BeginInvoke(new Action(()=>
            {
                Logger.Instance.Info("BalanceManager", "PromptForNoTime", "Begin and balvalue is {0}", 0);
                // Only OFFLINE gets the login prompt; ONLINE and UnKnow both get the buy-now
                // prompt. In either case HasShowedBalanceReminder_0_minute is set before the
                // dialog is requested, and nothing is shown if no handler is attached to
                // ShowMessageDialogEvent.
                if (EvritraIDManager.Instance.GetUserLoginStatus() == EvritraIDLoginStatus.OFFLINE)
                {
                    HasShowedBalanceReminder_0_minute = true;
                    ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs()
                    {
                        Title = PresenterDisplay.StringResources.Dialog_Confirm_Title,
                        FromView = viewType,
                        ToView = ViewType.MessageDialog,
                        MessageDialogType = Dialog_Type.BalanceAlarmReminder,
                        ShowCheckOption = false,
                        MainMessage = PresenterDisplay.StringResources.NoTimeLeave_OffLine,
                        YesBtn_Text = Localization.PresenterDisplay.StringResources.Dialog_Login,
                        Sender = owner
                    });
                }
                else
                {

                    HasShowedBalanceReminder_0_minute = true;
                    ViewModelManager.Instance.ShowMessageDialogEvent?.Invoke(new ChangeViewEventArgs() {
                        Title = PresenterDisplay.StringResources.Dialog_Confirm_Title,
                        FromView = viewType, ToView = ViewType.MessageDialog,
                        MessageDialogType = Dialog_Type.BalanceAlarmReminder,
                        ShowCheckOption = false,
                        MainMessage = PresenterDisplay.StringResources.NoTimeLeave,
                        YesBtn_Text = Localization.PresenterDisplay.StringResources.Dialog_BuyNow,
                        Sender=owner });
                }
                Logger.Instance.Info("BalanceManager", "PromptForNoTime", "End");
            }));
        }
        public void StartPurchase()
        {
            // A packaged app goes to the in-app store view. Otherwise only the exact culture name
            // zh-CN opens the purchase link, and any other culture does nothing.
            if (NativeWrapper.IsUwpApp())
            {
                StartPurchase_WorldWide();
                return;
            }
            if (CultureInfoManager.CurrentUICulture.Name.Equals("zh-CN"))
            {
                StartPurchase_PRC();
            }
        }

        private void StartPurchase_PRC()
        {
            try
            {
                Logger.Instance.Info("BalanceManager", "StartPurchase_PRC", "Begin");
                // A failure to start the handler is logged and swallowed, so the caller gets no
                // signal of it.
                Process.Start(PurchageUrl);
                Logger.Instance.Info("BalanceManager", "StartPurchase_PRC", "End");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("BalanceManager", "StartPurchase_PRC", "Failed for {0}", ex.Message);
            }
        }

        private void StartPurchase_WorldWide()
        {
            // Asks for navigation from the individual center to the store product view on the main
            // screen. If no ChangeViewEvent handler is attached, nothing happens.
            ViewModelManager.Instance.ChangeViewEvent?.Invoke(new ChangeViewEventArgs()
            {
                FromView = ViewType.IndividualCenter,
                ToView = ViewType.StoreProduct,
                Placement = EM_Placement.Screen
            });
        }

        #region Singleton
        public static BalanceManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both passed the outer test from each
                // creating an instance.
                if (_instance == null)
                {
                    lock (_sLock)
                    {
                        if (_instance == null)
                            _instance = new BalanceManager();
                    }
                }
                return _instance;
            }
        }

        private static BalanceManager _instance;
        #endregion
    }
}
