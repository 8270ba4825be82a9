// Stand-in for the PlayFab SDK's JSON values: objects are string-keyed dictionaries, arrays are lists.
using System.Collections.Generic;

namespace PlayFab.Json
{
    /// <summary>A JSON object as a cloud script result holds it: values are string, long, double, bool, null, JsonObject or JsonArray.</summary>
    public class JsonObject : Dictionary<string, object>
    {
    }

    public class JsonArray : List<object>
    {
    }
}
