namespace Evritra.Voice.Common.LUDP
{
    /// <summary>
    /// The category and action names that callers pass to Track.
    /// </summary>
    public partial class LudpWapper
    {
        public static class Category
        {
            public const string EvritraID = "EvritraID";
        }

        public static class Action
        {
            public const string Login = "Login";
            public const string Logout = "Logout";
        }
    }
}
