// Stand-in for Unity's UnityEngine.LogType (kinds of log messages).
namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }
}
