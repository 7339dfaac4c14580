using System.Threading.Tasks;
using System.Windows;
using Evritra.Voice.ActionEngine.WindowManagement;
using Evritra.Voice.Common;
using Evritra.Voice.VoiceViewModel.ViewModel;

namespace GlobalPresenter.Views
{
    /// <summary>
    /// The app the dialog was shown for is uninstalled when the user confirms; the view model
    /// then hides the dialog.
    /// </summary>
    public partial class UWPUninstallWindow : Window
    {
        internal UninstallAppItem Item { get; set; }

        public UWPUninstallWindow(UWPUninstallViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnUninstall(object sender, RoutedEventArgs e)
        {
            UninstallAppItem item = Item;
            if (item != null)
            {
                Task.Run(() => UninstallAppManager.Uninstall(item));
            }
        }
    }
}
