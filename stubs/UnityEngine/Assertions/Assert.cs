// Stand-in for Unity's UnityEngine.Assertions.Assert (failed checks are logged as errors, as in a player build).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message)
        {
            if (!condition) Debug.LogError("Assertion failed" + (message != null ? ": " + message : ""));
        }
    }
}
