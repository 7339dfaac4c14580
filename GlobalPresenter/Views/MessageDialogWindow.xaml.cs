/*
 * Modal confirmation bound to the change-view arguments. OnYes sets DialogResult to true, which
 * closes the dialog and makes ShowDialog return true; the caller reads SaveFilesChecked
 * afterwards.
 */
using System.Windows;
using Evritra.Voice.VoiceViewModel.Model;

namespace GlobalPresenter.Views
{
    public partial class MessageDialogWindow : Window
    {
        public MessageDialogWindow(ChangeViewEventArgs args)
        {
            InitializeComponent();
            DataContext = args;
        }

        /// <summary>
        /// Whether the user kept the save-files option ticked.
        /// </summary>
        public bool SaveFilesChecked => SaveFiles.IsChecked == true;

        private void OnYes(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
