using System.Collections.Generic;

namespace Evritra.Voice.DataModels
{
    /// <summary>
    /// The ActionData of a widget action (AddWidget, Music_Prompt, MeetingArrange): the card's
    /// values and the intent that asked for it.
    /// </summary>
    public class WidgetData
    {
        public Dictionary<string, object> EntityValues { get; set; }

        public DCCSResponseData DCCSResponse { get; set; }
    }
}
