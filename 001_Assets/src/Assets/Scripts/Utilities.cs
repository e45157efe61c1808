using BravelandOnline;
using BravelandOnline.Core;
using BravelandOnline.Field;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalteNex;
using UnityEngine;

public static class Utilities {

  public static readonly object DummyValue = new object();

  public static bool True<T>(this Dictionary<T, bool> dic, T key) {
    bool v;
    return dic.TryGetValue(key, out v) && v;
  }

  public static T LoadExcludableObject<T>(string path) where T : ScriptableObject {
    var result = Resources.Load<T>(path);
    #if UNITY_EDITOR
    if (result == null) {
      var asset = UnityEditor.AssetDatabase.LoadAssetAtPath<T>("Assets/Resources/" + path + Path.GetExtension(path));
      if (asset != null) {
        Debug.LogWarningFormat("{0} successfully loaded from path", typeof(T).Name);
        result = asset;
      }
    }
    #endif
    return result;
  }

  public static Vector2 Bezier(float t, Vector2 p0, Vector2 p1, Vector2 p2) {
    var u = 1f - t;
    return u * u * p0 + 2f * u * t * p1 + t * t * p2;
  }

  public static Vector3 Bezier(float t, Vector3 p0, Vector3 p1, Vector3 p2) {
    var u = 1f - t;
    return new Vector3(
      u * u * p0.x + 2f * u * t * p1.x + t * t * p2.x,
      u * u * p0.y + 2f * u * t * p1.y + t * t * p2.y,
      u * p0.z + t * p2.z
    );
  }

  public static Vector2 BezierDerivative(float t, Vector2 p0, Vector2 p1, Vector2 p2) {
    var u = 1f - t;
    return 2f * (u * (p1 - p0) + t * (p2 - p1));
  }

  public static Vector3 BezierDerivative(float t, Vector3 p0, Vector3 p1, Vector3 p2) {
    var u = 1f - t;
    return new Vector3(
      2f * (u * (p1.x - p0.x) + t * (p2.x - p1.x)),
      2f * (u * (p1.y - p0.y) + t * (p2.y - p1.y)),
      0
    );
  }

  public static IEnumerator WaitForPopup(Popup popup) {
    while (popup) {
      yield return null;
    }
  }

  public static bool WaitFps(ref int counter) {
    if (counter < 5 && Time.deltaTime > 0.04f) {
      counter++;
      return true;
    }
    return false;
  }

  public const int DirectionCount = 6;
  public const int DirectionInvert = 3;
  public static readonly IntVector2[] Directions = new IntVector2[] {
    new IntVector2(+1, +0), // 0
    new IntVector2(+1, +1), // 1
    new IntVector2(+0, +1), // 2
    new IntVector2(-1, +0), // 3
    new IntVector2(-1, -1), // 4
    new IntVector2(+0, -1)  // 5
  };
  public static readonly List<IntVector2[]> DirectionsExtended = new List<IntVector2[]> {
    new IntVector2[] {new IntVector2(+1, +0), new IntVector2(+2, +1), new IntVector2(+2, +0), new IntVector2(+1, -1)}, // 0
    new IntVector2[] {new IntVector2(+1, +1), new IntVector2(+1, +2), new IntVector2(+2, +2)}, // 1
    new IntVector2[] {new IntVector2(+0, +1), new IntVector2(+0, +2)}, // 2
    new IntVector2[] {new IntVector2(-1, +0), new IntVector2(-2, -1), new IntVector2(-2, +0), new IntVector2(-1, +1)}, // 3
    new IntVector2[] {new IntVector2(-1, -1), new IntVector2(-2, -2)}, // 4
    new IntVector2[] {new IntVector2(+0, -1), new IntVector2(+0, -2), new IntVector2(-1, -2)}  // 5
  };
  public static readonly Queue<IntVector2> BreadthQueue = new Queue<IntVector2>();

  public static readonly Encoding UTF8Encoding = new System.Text.UTF8Encoding(false);

  public static int IfZero(this int comparand, int result) {
    return comparand == 0 ? result : comparand;
  }

  public static void Min(ref float min, float v) {
    if (v < min)
      min = v;
  }
  public static void Max(ref float max, float v) {
    if (v > max)
      max = v;
  }
  public static void Swap<T>(ref T a, ref T b) {
    T t = a;
    a = b;
    b = t;
  }

  public static int IfNegative(this int comparand, int result) {
    return comparand >= 0 ? comparand : result;
  }

  public static int IfNotPositive(this int comparand, int result) {
    return comparand > 0 ? comparand : result;
  }

  public static int BinarySearchFirst<T1, T2>(this IList<T1> list, T2 value, BinarySearchComparer<T1, T2> comparer) {
    return BinarySearchFirst(list, value, 0, list.Count, comparer);
  }

  public static int BinarySearchFirst<T1, T2>(this IList<T1> list, T2 value, int start, int end, BinarySearchComparer<T1, T2> comparer) {
    int L = start - 1; // not valid
    int R = end; // defenitly invalid
    while (L + 1 != R) {
      var M = (L + R) / 2;
      var cmp = comparer(list[M], value);
      if (cmp < 0) {
        L = M;
      } else {
        R = M;
      }
    }

    if (R >= end) {
      return ~end;
    }

    if (comparer(list[R], value) != 0) {
      return ~R;
    }

    return R;
  }

  public static int BinarySearchFirst<T1, T2>(this IList<T1> list, T2 value, int start, int end, BinarySearchIndexComparer<T1, T2> comparer) {
    int L = start - 1; // not valid
    int R = end; // defenitly invalid
    while (L + 1 != R) {
      var M = (L + R) / 2;
      var cmp = comparer(list, M, value);
      if (cmp < 0) {
        L = M;
      } else {
        R = M;
      }
    }

    if (R >= end) {
      return ~end;
    }

    if (comparer(list, R, value) != 0) {
      return ~R;
    }

    return R;
  }

  public static void Shuffle<T>(this List<T> list, IRandom random = null) {
    random = random ?? DefaultRandom.instance;
    for (int i = list.Count; i > 0; i--) {
      var i2 = random.Range(0, i);
      if (i2 == i - 1) {
        continue;
      }
      T item = list[i2];
      list[i2] = list[i - 1];
      list[i - 1] = item;
    }
  }

  public static void Shuffle<T>(this T[] list, IRandom random = null) {
    random = random ?? DefaultRandom.instance;
    for (int i = 0; i < list.Length - 1; i++) {
      var i2 = random.Range(i, list.Length);
      T item = list[i2];
      list[i2] = list[i];
      list[i] = item;
    }
  }

  public static string MakeTimeOneComponent(int seconds) {
    string time = MakeTime(seconds);
    int spaceIndex = time.IndexOf(" ");
    if (spaceIndex == -1)
      return time;
    return time.Substring(0, spaceIndex); 
  }

  public static string MakeTime(int seconds) {
    StringBuilder time = new StringBuilder(25);
    string days = Localization.GetMessage("Common.Days");
    string hours = Localization.GetMessage("Common.Hours");
    string minutes = Localization.GetMessage("Common.Minutes");
    string secondsStr = Localization.GetMessage("Common.Seconds");

    time.Length = 0;
    if (seconds < 0) {
      seconds = -seconds;
      time.Append("-");
    }

    int signCount = int.MaxValue;
    int v;

    v = seconds / (24 * 60 * 60);
    if (v > 0) {
      time.Append(v);
      time.Append(days);

      if (signCount == int.MaxValue)
        signCount = 0;
    }

    seconds %= (24 * 60 * 60);

    v = seconds / (60 * 60);
    if (v > 0) {
      if (time.Length > 0)
        time.Append(" ");
      time.Append(v);
      time.Append(hours);

      if (signCount == int.MaxValue)
        signCount = 1;
    }

    if (signCount > 0) {
      seconds %= (60 * 60);

      v = seconds / 60;
      if (v > 0) {
        if (time.Length > 0)
          time.Append(" ");
        time.Append(v);
        time.Append(minutes);
      }
    }
    
    if (signCount > 1) {
      seconds %= 60;

      v = seconds;
      if (time.Length > 0)
        time.Append(" ");
      time.Append(v);
      time.Append(secondsStr);
    }
    
    return time.ToString();
  }

  public static void ScaleTextWidth(PPTextMesh text, int maxSizeWidthTextBox) {
    if (!text || string.IsNullOrEmpty(text.text))
      return;

    float size = text.GetComponent<Renderer>().bounds.size.x;
    float scale = 1f;
    if (text.transform.lossyScale.x > Mathf.Epsilon) {
      scale = 1f / text.transform.lossyScale.x;
      size *= scale;
    }

    bool removed = false;
    while ((!removed || text.text.Length > 4) && size > maxSizeWidthTextBox) {
      if (removed) {
        text.text = text.text.Remove(text.text.Length - 4, 4); //4 symbol
      } else {
        text.text = text.text.Remove(text.text.Length - 1); //1 symbol
      }
      text.text = text.text + "...";
      size = text.GetComponent<Renderer>().bounds.size.x * scale;
      removed = true;
    }
  }

  public static void DivideTextWidth(PPTextMesh text, int maxSizeWidthTextBox) {
    if (!text || string.IsNullOrEmpty(text.text))
      return;

    float size = text.GetComponent<Renderer>().bounds.size.x;
    float scale = 1f;
    if (text.transform.lossyScale.x > Mathf.Epsilon) {
      scale = 1f / text.transform.lossyScale.x;
      size *= scale;
    }
    string originalText = text.text;
    List<string> textStrings = new List<string>();
    text.text = string.Empty;

    for (int i = 0; i < originalText.Length; i++) {
      text.text += originalText[i];
      size = text.GetComponent<Renderer>().bounds.size.x * scale;
      if (size > maxSizeWidthTextBox) {
        textStrings.Add(text.text);
        text.text = string.Empty;
      }
    }
    if (!string.IsNullOrEmpty(text.text)) {
      textStrings.Add(text.text);
    }

    //Fix position text
    if (textStrings.Count > 3) {
      Vector3 pos = text.transform.localPosition;
      pos = new Vector3(pos.x, pos.y - 10, pos.z);
      text.transform.localPosition = pos;
    }
    
    text.text = string.Join("\n", textStrings.ToArray());
  }

  public static string ScaleStringWidth(string text, int maxLength) {
    if (string.IsNullOrEmpty(text) || maxLength >= text.Length)
      return text; 
    return text.Substring(0, maxLength) + "...";
  }

  public static int CeilTo(this int value, int divisor) {
    if (value % divisor == 0)
      return value;
    return value + (divisor - value % divisor);
  }

  public static int FloorTo(this int value, int divisor) {
    if (value % divisor == 0)
      return value;
    return value - value % divisor;
  }

  public static void AttachTo(this Transform child, Transform parent) {
    AttachTo(child, parent, Vector3.zero);
  }

  public static void AttachTo(this Transform child, Transform parent, Vector3 localPosition) {
    child.parent = parent;
    child.localPosition = localPosition;
    child.localScale = Vector3.one;
  }

  public static DateTime GetLocalTime(DateTime paramTime, DateTime serverUTC, DateTime clientUTC) {
    var offset = Round(clientUTC - serverUTC, TimeSpan.FromMinutes(30));
    return paramTime.ToLocalTime() + offset;
  }

  private static TimeSpan Round(TimeSpan dt, TimeSpan d) {
    var delta = dt.Ticks;
    if (delta > 0) {
      delta += d.Ticks / 2;
    } else {
      delta -= d.Ticks / 2;
    }
    return new TimeSpan(delta / d.Ticks * d.Ticks);
  }

  private static readonly DateTime s_epoch = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
  public static long GetUnixTime() {
    return (long) (DateTime.UtcNow - s_epoch).TotalSeconds;
  }

  public static long ToUnixTime(this DateTime dateTime) {
    dateTime = dateTime.ToUniversalTime();
    if (dateTime == DateTime.MinValue)
      return 0;
    return (long) (dateTime - s_epoch).TotalSeconds;
  }

  public static string FormatK(this int x, int availableValue, int length = 0) {
    var lenFormat = length > 0 ? string.Format("G{0}", length) : "G";
    return x >= availableValue ? (x / 1000f).ToString(lenFormat) + "K" : x.ToString();
  }

  public static FieldTile AsFieldTile(this object obj) {
    if (obj == null)
      return null;
    var tile = obj as FieldTile;
    if (tile)
      return tile;
    var o = obj as FieldObject;
    if (o)
      return o.tile;
    return null;
  }

  public static CreatureStack AsCreatureStack(this object obj) {
    if (obj == null)
      return null;
    var stack = obj as CreatureStack;
    if (stack)
      return stack;
    var tile = obj as FieldTile;
    if (tile)
      return tile.creature;
    var creature = obj as Creature;
    if (creature)
      return creature.stack;
    var o = obj as CreatureMetadata;
    if (o)
      return o.creature.stack;
    return null;
  }

  public static IEnumerator WaitForAnimationAndRelease(AnimationSequence ani) {
    while (!ani.CheckFinished())
      yield return null;
    ani.Release();
  }
}

public class ValueRef<T> where T : struct {
  public T Value;
}

public struct UtilityMap {
  public UtilityTile[,] map;
  public Queue<IntVector2> queue;

  public UtilityMap(int width, int height) {
    map = new UtilityTile[width, height];
    queue = new Queue<IntVector2>();
  }

  public void Clear() {
    queue.Clear();
    Array.Clear(map, 0, map.Length);
  }
}

public struct UtilityTile {
  public bool marked;
  public uint flags;
  public int value;

  public bool GetFlag(byte position) {
    return (flags & (1u << position)) != 0;
  }

  public void SetFlag(byte position, bool value) {
    if (value)
      flags |= 1u << position;
    else
      flags &= ~(1u << position);
  }
}
