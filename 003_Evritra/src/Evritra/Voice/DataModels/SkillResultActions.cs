namespace Evritra.Voice.DataModels
{
    /// <summary>
    /// Action names of a skill result that the main client carries out.
    /// </summary>
    public enum SkillResultActions
    {
        AddWidget,
    }

    /// <summary>
    /// Action names of a skill result handled by the assistant's core.
    /// </summary>
    public enum CoreActions
    {
        AddWidget,
    }

    /// <summary>
    /// Whether an app a skill needs can be used.
    /// </summary>
    public enum AppStatusType
    {
        UnAvailiable = 0,
        Availiable,
    }

    /// <summary>
    /// Names shared by the skills and the panel's cards.
    /// </summary>
    public static class UIConstants
    {
        /// <summary>
        /// The intent action with which a card hands the user's input back to its skill.
        /// </summary>
        public enum UIInputProcessSkillResult
        {
            UIInput_QUATAVIK,
        }
    }
}
