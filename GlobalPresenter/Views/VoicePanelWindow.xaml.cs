using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Evritra.Voice.Common;

namespace GlobalPresenter.Views
{
    /// <summary>
    /// The floating panel. Its card is the view model (or widget data) last shown; the panel's
    /// templates pick the card's controls by its type.
    /// </summary>
    public partial class VoicePanelWindow : Window
    {
        public VoicePanelWindow()
        {
            InitializeComponent();
        }

        public void ShowCard(object card)
        {
            if (card != null)
            {
                Card.Content = card;
            }
            Show();
        }

        private void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (System.Exception ex)
            {
                Logger.Instance.Error(nameof(VoicePanelWindow), "OnRequestNavigate", "Failed for {0}", ex.Message);
            }
            e.Handled = true;
        }
    }
}
