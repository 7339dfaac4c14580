namespace Evritra.Voice.DataModels
{
    /// <summary>
    /// Base of every skill module, in the service (ServiceSkillModule) and in the client
    /// (ClientSkillModule). A module answers the DCCS intents whose Module is its name.
    /// </summary>
    public abstract class SkillModule
    {
        /// <summary>
        /// The DCCS module name this skill answers, matched ignoring case.
        /// </summary>
        public abstract string ModuleName { get; }
    }
}
