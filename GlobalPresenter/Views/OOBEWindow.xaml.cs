/*
 * First-run dialog. OK copies the chosen area, language and voice setting into the config file's
 * setting section, then closes.
 */
using System.Windows;
using Evritra.Voice.Common;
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

        /// <summary>
        /// The choice goes to the service's config, where the OOBE reads it back.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            OOBEViewModel viewModel = (OOBEViewModel)DataContext;
            // Item1 of each chosen tuple is stored; an area or language that was never chosen
            // gives null.
            OOBEInfoData choice = new OOBEInfoData { Endpoint = viewModel.CurrentArea?.Item1, Language = viewModel.CurrentLang?.Item1, VoiceEnabled = viewModel.VoiceEnable };
            // ViewHost later reads this EndPoint back, lowercased, as the Store's region.
            NativeWrapper.WritePrivateProfileString("setting", "EndPoint", choice.Endpoint, NativeWrapper.LVAConfigFile);
            NativeWrapper.WritePrivateProfileString("setting", "Language", choice.Language, NativeWrapper.LVAConfigFile);
            // The flag is stored as the bool's text, "True" or "False".
            NativeWrapper.WritePrivateProfileString("setting", "VoiceEnabled", choice.VoiceEnabled.ToString(), NativeWrapper.LVAConfigFile);
            Close();
        }
    }
}
