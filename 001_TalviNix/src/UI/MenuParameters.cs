namespace TalviNix.UI
{
    /// <summary>
    /// Base of the values a menu is opened with; Open hands them to the menu's OnSetup before its
    /// OnActivate. Each menu casts them to its own parameter type.
    /// </summary>
    public class MenuParameters
    {
    }
}
