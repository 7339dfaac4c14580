/*
 * Loads the region's add-ons once the window has loaded. A purchase starts from the product bound
 * to the clicked element. Every step reports into the Status text, and an exception ends the step
 * with its message shown there.
 */
using System;
using System.Windows;
using Evritra.Voice.Common;
using Evritra.Voice.IAP.IAP;
using Evritra.Voice.VoiceViewModel.ViewModel.common;
using Windows.Services.Store;

namespace GlobalPresenter.Views
{
    /// <summary>
    /// Lists the Store's add-ons for the region and buys one: the Store's purchase first, and only
    /// when the Store reports it succeeded is the add-on charged to the account, whose balance is
    /// then read again.
    /// </summary>
    public partial class StoreProductWindow : Window
    {
        private readonly LanguageIAP _iap;

        public StoreProductWindow(string region)
        {
            InitializeComponent();
            // The region arrives from ViewHost as the lowercased EndPoint setting.
            _iap = new LanguageIAP(region);
            Loaded += OnLoaded;
        }

        /// <summary>
        /// These are async void handlers, so each catches its own exceptions; one escaping would be
        /// raised on the dispatcher.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Groups.ItemsSource = await _iap.GetProductForCurrentRegion();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(StoreProductWindow), "OnLoaded", "Failed for {0}", ex.Message);
                Status.Text = ex.Message;
            }
        }

        private async void OnBuy(object sender, RoutedEventArgs e)
        {
            // The product comes from the clicked element's DataContext; a click on anything not
            // bound to a product is ignored.
            StoreProductInfo product = (sender as FrameworkElement)?.DataContext as StoreProductInfo;
            if (product == null)
            {
                return;
            }
            try
            {
                StorePurchaseStatus status = await _iap.PurchaseAddOnAsync(product.StoreId);
                Logger.Instance.Info(nameof(StoreProductWindow), "OnBuy", "{0} purchase status is {1}", product.StoreId, status);
                Status.Text = status.ToString();
                // Any status other than Succeeded, such as a cancelled purchase, is shown and
                // nothing is charged.
                if (status != StorePurchaseStatus.Succeeded)
                {
                    return;
                }
                Tuple<bool, string> charged = await _iap.ChargePurchasedAddon(product.StoreId);
                // On a charge failure, Item2's message replaces the purchase status.
                Status.Text = charged.Item1 ? status.ToString() : charged.Item2;
                if (charged.Item1)
                {
                    // Only a successful charge refreshes the balance; the returned value is not
                    // used here.
                    await BalanceManager.Instance.GetAvailableTimeAsync(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(nameof(StoreProductWindow), "OnBuy", "Failed for {0}", ex.Message);
                Status.Text = ex.Message;
            }
        }
    }
}
