namespace LORREVEX.Framework
{
    /// <summary>
    /// On Windows this would hook the message boxes of the thread to relabel their buttons. Here
    /// the boxes keep their standard labels, so Register and Unregister do nothing.
    /// </summary>
    public static class MessageBoxManager
    {
        public static void Register()
        {
        }

        public static void Unregister()
        {
        }
    }
}
