/*
 * Packs Unity objects as JSON chunks tagged with a key, object name and runtime type name, and
 * restores them either as new ScriptableObject instances created from that type name or by
 * overwriting existing objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalviNix
{
  [Serializable]
  public class JsonContainer
  {
    [Serializable]
    public class JsonChunk
    {
      public string key;
      public string name;
      public string className;
      public string json;

      public JsonChunk(string k, string n, string c, string j)
      {
        key = k;
        name = n;
        className = c;
        json = j;
      }

      public ScriptableObject GetScriptableObject()
      {
        // className comes from GetType().ToString() in AddChunk, so it holds the
        // namespace-qualified type name.
        ScriptableObject obj = ScriptableObject.CreateInstance(className);
        JsonUtility.FromJsonOverwrite(json, obj);
        obj.name = name;
        return obj;
      }

      public void WriteScriptableObjectToList(ScriptableObject[] destObjList)
      {
        // Matches by object name; the first match wins, and with no match the list is left
        // untouched.
        ScriptableObject obj = Array.Find(destObjList, o => o.name == name);
        if (obj)
        {
          JsonUtility.FromJsonOverwrite(json, obj);
        }
      }
      
      public void WriteScriptableObject(ScriptableObject destObj)
      {
        if (destObj)
        {
          JsonUtility.FromJsonOverwrite(json, destObj);
        }
      }
    }

    public List<JsonChunk> chunks;

    public void AddChunk(string key, UnityEngine.Object obj)
    {
      if (chunks == null)
      {
        chunks = new List<JsonChunk>();
      }

      chunks.Add(new JsonChunk(key, obj.name, obj.GetType().ToString(), JsonUtility.ToJson(obj)));
    }
  }
}
