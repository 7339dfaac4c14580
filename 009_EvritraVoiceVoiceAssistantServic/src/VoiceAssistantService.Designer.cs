namespace Evritra.Voice.VoiceAssistantService
{
    partial class VoiceAssistantService
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "VoiceAssistantService";
        }
    }
}
