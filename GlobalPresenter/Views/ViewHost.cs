namespace GlobalPresenter
{
    /// <summary>
    /// Opens and closes the main client's views from the events that ask for them.
    /// </summary>
    public static class ViewHost
    {
        public static void Initial(ClientMessageRouter router)
        {
        }
    }
}
