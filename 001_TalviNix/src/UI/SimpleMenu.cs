namespace TalviNix.UI
{
    /// <summary>
    /// Menu shown and hidden as it is, with no transition of its own.
    /// </summary>
    public class SimpleMenu<T> : Menu<T> where T : SimpleMenu<T>
    {
        public static T Show()
        {
            return Show(null);
        }

        /// <summary>
        /// Returns the opened menu, or null when no instance could be made.
        /// </summary>
        public static T Show(MenuParameters menuParameters)
        {
            Open(menuParameters);
            return Instance;
        }

        public static void Hide()
        {
            Close();
        }
    }
}
