namespace TalviNix.UI
{
    /// <summary>
    /// Menu for system notices (network loss and the like). It outlives scene loads, so a notice
    /// shown before a state change stays up until it is hidden in the next scene.
    /// </summary>
    public class SystemMenu<T> : SimpleMenu<T> where T : SystemMenu<T>
    {
        protected override void Awake()
        {
            base.Awake();

            // Only a root object survives a load, so one made under a menu manager is moved out.
            transform.SetParent(null, false);
            DontDestroyOnLoad(gameObject);
        }
    }
}
