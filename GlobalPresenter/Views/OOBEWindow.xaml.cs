using System.Windows;
using Evritra.Voice.VoiceViewModel.ViewModel;

namespace GlobalPresenter.Views
{
    public partial class OOBEWindow : Window
    {
        public OOBEWindow(OOBEViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
