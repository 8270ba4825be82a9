// Stand-in for Unity's UnityEngine.Collision: what OnCollision* messages carry (the stand-in simulates no collisions).
namespace UnityEngine
{
    public class Collision
    {
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public ContactPoint[] contacts => m_Contacts;
    }
}
