/*
 * Helpers over the project's JSON value types for reading optional fields, creating nested
 * containers on demand and copying arrays into plain C# arrays. Every helper returns null or
 * false, rather than throwing, when the receiver itself is null.
 */
using System;
using LitJson;

namespace RalteNex
{
    public static class JsonExtensions
    {  
      /// <summary>
      /// Returns the child object under key, creating and storing an empty one when the key is
      /// missing or holds null, so repeated calls build a nested path in place.
      /// </summary>
      public static JObject EnsureObject(this JValue obj, string key)
      {
        if(obj == null) return null;  
        
        var j = (JObject)obj;
        JValue res;
        if(!j.TryGetValue(key, out res) || res == null)
        {
          var objInst = new JObject();
          j[key] = objInst;
          return objInst;
        }
        else
          return res.Object();
      }

      public static JArray EnsureArray(this JValue obj, string key)
      {
        if(obj == null) return null;  
        
        var j = (JObject)obj;
        JValue res;
        if(!j.TryGetValue(key, out res) || res == null)
        {
          var obj2 = new JArray();
          j[key] = obj2;
          return obj2;
        }
        else
          return res.Array();
      }
      
      /// <summary>
      /// Matches only String entries; nulls and values of other types are skipped, so an int 5
      /// never matches "5".
      /// </summary>
      public static bool ContainsValue(this JArray array, string value)
      {
        if(array == null) return false;
        
        for(int i = 0; i < array.Count; ++i)
        {
          var str = array[i];
          if(str != null && str.ValueType == JValueType.String && str.String() == value)
            return true;
        }
        return false;
      }
      
      
      /// <summary>
      /// Same scan as the string overload, but only Int entries count, so a string "5" does not
      /// match 5.
      /// </summary>
      public static bool ContainsValue(this JArray array, int value)
      {
        if(array == null) return false;
        
        for(int i = 0; i < array.Count; ++i)
        {
          var str = array[i];
          if(str != null && str.ValueType == JValueType.Int && str.Int() == value)
            return true;
        }
        return false;
      }
      
      
      public static JValue[] ToArray(this JArray array)
      {
        if(array == null) return null;
        var data = new JValue[array.Count];
        for(int i = 0, iCount = array.Count; i < iCount; ++i)
          data[i] = array[i];
        return data;
      }
      
      /// <summary>
      /// Each element is read with String(), so the result keeps the array's length and order.
      /// </summary>
      public static string[] ToStringArray(this JArray array)
      {
        if(array == null) return null;
        var data = new string[array.Count];
        for(int i = 0, iCount = array.Count; i < iCount; ++i)
          data[i] = array[i].String();
        return data;
      }
      
      public static JObject[] ToObjectArray(this JArray array)
      {
        if(array == null) return null;
        var data = new JObject[array.Count];
        for(int i = 0, iCount = array.Count; i < iCount; ++i)
          data[i] = array[i].Object();
        return data;
      }
      
      /// <summary>
      /// Copies every key of extra into obj, overwriting keys both share, and returns obj itself
      /// for chaining.
      /// </summary>
      public static JObject AppendExtra(this JObject obj, JObject extra)
      {
        if(obj == null || extra == null) return obj;
        
        foreach(var kv in extra)
          obj[kv.Key] = kv.Value;
        return obj;
      }
      
      /// <summary>
      /// Gives null both for a missing key and for a key stored as null, letting callers tell
      /// absence from a zero.
      /// </summary>
      public static float? FloatOrNull(this JValue obj, string key)
      {
        if(obj == null) return null;
        var j = (JObject)obj;
        JValue value;
        return j.TryGetValue(key, out value) && value != null ? value.Float() : (float?)null;
      }
      
      public static int? IntOrNull(this JValue obj, string key)
      {
        if(obj == null) return null;
        var j = (JObject)obj;
        JValue value;
        return j.TryGetValue(key, out value) && value != null ? value.Int() : (int?)null;
      }
    }
}
