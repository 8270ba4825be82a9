/*
 * Makes the server-side fx manager reachable through a static field set in Awake, so the most
 * recently awakened instance is the one exposed.
 */
namespace TalviNix
{
    public class ServerFxManager : GameFxManager
    {
        public static ServerFxManager serverInstance;

        protected override void Awake()
        {
            base.Awake();
            serverInstance = this;
        }
    }
}
