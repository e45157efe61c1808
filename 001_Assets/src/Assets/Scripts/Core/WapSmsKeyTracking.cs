/*
 * Builds signed tracking events and posts them over HTTP, trying a list of servers in turn. The
 * static WapSmsKeyTracking helpers collect player, purchase and install data for one event name.
 * WapSmsKeyRequest adds device, locale, app and referrer fields, sorts everything by key, and
 * signs the result with an MD5 hex digest into a single form. It is then driven as an IEnumerator:
 * each MoveNext polls the current WWW and moves to the next URL on timeout, HTTP error or a reply
 * that is not a JSON object. It stops when a reply parses or the URLs run out.
 */
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BravelandOnline {
  public class WapSmsKeyRequest : IEnumerator, IDisposable {
    /// <summary>
    /// Index into _urls of the server being tried; it advances by one after each failed attempt.
    /// </summary>
    private int _remote;
    private WWW _www;
    private float _wwwStart;
    private float _wwwTimeout;
    private WWWForm _form;
    private string[] _urls;

    public WapSmsKeyRequest(string projectId, string[] urls, string secret, string action, List<KeyValuePair<string, string>> parameters) {
      _urls = urls;
      // The form is signed once here and the same body is posted to every URL. Global singletons
      // such as PlatformExtrasManager and Player are read at construction time.
      _form = Sign(action, projectId, parameters, secret);
    }

    public bool IsCompleted { get; private set; }
    public JObject Result { get; private set; }

    private static WWWForm Sign(string action, string projectId, List<KeyValuePair<string, string>> data, string secret) {
      var parameters = new List<KeyValuePair<string, string>>(12 + data.Count);
      parameters.Add(new KeyValuePair<string, string>("action", action));
      parameters.Add(new KeyValuePair<string, string>("platform", "android"));
      parameters.Add(new KeyValuePair<string, string>("version", PlatformUtilities.GetVersion()));
      parameters.Add(new KeyValuePair<string, string>("lang", (Localization.GetLocaleCode(Localization.currentLocale) ?? "-").ToUpperInvariant()));
      parameters.Add(new KeyValuePair<string, string>("region", Application.systemLanguage.ToString()));
      parameters.Add(new KeyValuePair<string, string>("slang", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage.ToUpperInvariant()));
      parameters.Add(new KeyValuePair<string, string>("country", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry.ToUpperInvariant()));

      parameters.Add(new KeyValuePair<string, string>("app", GameConfig.appId));
      parameters.Add(new KeyValuePair<string, string>("guid", GameConfig.installationId));

      var referrerData = GlobalSingleton<PlatformExtrasManager>.current.GetReferrerParameters();
      var cache = GlobalSingleton<Player>.current.cache;
      AddReferrer(parameters, referrerData, "channel", cache.trackingChannel);
      AddReferrer(parameters, referrerData, "extra", cache.trackingExtra);
      AddReferrer(parameters, referrerData, "url", cache.trackingUrl);
      AddReferrer(parameters, referrerData, "source", cache.trackingSource);
      AddReferrer(parameters, referrerData, "friend", cache.trackingFriend);

      parameters.AddRange(data);
      // The ordinal key sort fixes the order in which pairs are concatenated, so the signed string
      // does not depend on the order fields were added.
      parameters.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));

      // This precomputes the builder capacity, counting a null value as empty.
      int size = 0;
      size += projectId.Length;
      for (int i = 0; i < parameters.Count; i++) {
        var p = parameters[i];
        size += p.Key.Length + 1 + (p.Value ?? string.Empty).Length;
      }
      size += secret.Length;
      var sigSource = new StringBuilder(size);
      // The signed text is projectId, then key=value pairs with no separator between them, then
      // the secret. For example, project "7", pairs action=track and app=x, and secret "s" give
      // "7action=trackapp=xs".
      sigSource.Append(projectId);
      for (int i = 0; i < parameters.Count; i++) {
        var p = parameters[i];
        sigSource.Append(p.Key);
        sigSource.Append("=");
        sigSource.Append(p.Value);
      }
      sigSource.Append(secret);

      byte[] result;
      using (MD5 md5 = new MD5CryptoServiceProvider()) {
        // This uses the BOM-less UTF-8 encoding from Utilities.
        result = md5.ComputeHash(Utilities.UTF8Encoding.GetBytes(sigSource.ToString()));
      }
      // The builder is reused for the hex digest: 16 MD5 bytes become 32 lowercase hex characters.
      sigSource.Length = 0;
      if (sigSource.Capacity < result.Length * 2)
        sigSource.Capacity = result.Length * 2;
      for (int i = 0; i < result.Length; i++) {
        sigSource.AppendFormat("{0:x2}", result[i]);
      }

      var form = new WWWForm();
      for (int i = 0; i < parameters.Count; i++) {
        var p = parameters[i];
        // A null value is posted as empty, which matches the signature, where appending null adds
        // nothing.
        form.AddField(p.Key, p.Value ?? string.Empty);
      }
      // The sig field is added after hashing, so it is not part of the signed data.
      form.AddField("sig", sigSource.ToString());
      sigSource.Length = 0;
      sigSource.Capacity = 0;
      return form;
    }

    /// <summary>
    /// The referrer dictionary value, or null, is wrapped with priority 1. The cached tracking
    /// value replaces it when its priority is equal or higher, so ties favour the cache. The winner
    /// is sent as referrer_&lt;name&gt; through TrackingValue's string conversion.
    /// </summary>
    private static void AddReferrer(List<KeyValuePair<string, string>> parameters, Dictionary<string, string> referrer, string name, TrackingValue trackingValue) {
      string referrerValue;
      var referrerTrackValue = new TrackingValue(referrer != null && referrer.TryGetValue(name, out referrerValue) ? referrerValue : null, 1);
      if (trackingValue.GetPriority() >= referrerTrackValue.GetPriority()) {
        referrerTrackValue = trackingValue;
      }
      parameters.Add(new KeyValuePair<string, string>("referrer_" + name, (string) referrerTrackValue));
    }

    #region IEnumerator

    object IEnumerator.Current {
      get { return _www; }
    }

    /// <summary>
    /// The first call starts a request to _urls[0]. Later calls return true while that request is
    /// pending. False means IsCompleted is set, with Result either a parsed object or null.
    /// </summary>
    bool IEnumerator.MoveNext() {
      if (IsCompleted)
        return false;

      if (_www != null) {
        bool timedOut = false;
        if (!_www.isDone) {
          // The timeout uses realtimeSinceStartup, so Time.timeScale does not affect it.
          if (Time.realtimeSinceStartup - _wwwStart > _wwwTimeout) {
            timedOut = true;
          } else {
            return true;
          }
        }

        var www = _www;
        _www = null;
        bool finished = false;
        if (timedOut) {
          finished = true;
        } else if (!string.IsNullOrEmpty(www.error)) {
          finished = true;
        }

        if (!finished) {
          try {
            // A parse failure or a reply that is not a JSON object is treated like a network
            // error, and the next URL is tried.
            Result = (JObject) JValue.FromJson(www.text);
            IsCompleted = true;
            return false;
          } catch {
          }
        }

        www.Dispose();
        _remote++;
        // When every URL has failed, the request completes with Result left null.
        if (_remote >= _urls.Length) {
          IsCompleted = true;
          return false;
        }
      }
      _www = new WWW(_urls[_remote], _form);
      _wwwStart = Time.realtimeSinceStartup;
      // The first server gets 15 seconds, and each fallback gets 10.
      _wwwTimeout = (_remote == 0) ? 15 : 10;
      return true;
    }

    /// <summary>
    /// Reset disposes any in-flight WWW and restarts from the first URL; the signed form is kept,
    /// so the same request can be run again.
    /// </summary>
    void IEnumerator.Reset() {
      if (_www != null) {
        _www.Dispose();
        _www = null;
      }
      _remote = 0;
      IsCompleted = false;
      Result = null;
    }

    void IDisposable.Dispose() {
      ((IEnumerator) this).Reset();
    }

    #endregion
  }

  public static class WapSmsKeyTracking {

    public static WapSmsKeyRequest Install() {
      return Request("install");
    }

    public static WapSmsKeyRequest Training() {
      return Request("training");
    }

    public static WapSmsKeyRequest Register() {
      return Request("register");
    }

    public static WapSmsKeyRequest Visit() {
      return Request("visit");
    }

    /// <summary>
    /// uid uses the live userId when player content is loaded and the id is non-zero, and the
    /// cached id otherwise. auth becomes "none" when no register provider is found. Times are Unix
    /// seconds, and ToUnixTime gives 0 for an unset DateTime.MinValue.
    /// </summary>
    private static WapSmsKeyRequest Request(string eventName) {
      var player = GlobalSingleton<Player>.current;
      var cache = player.cache;
      var playerIdStr = player.hasContent && player.userId != 0 ? player.userId.ToString() : cache.userId;
      var provider = RegisterProvider.GetRegisterProvider(cache.registerType);
      var auth = provider != null ? provider.trackingCode : "none";
      var parameters = new List<KeyValuePair<string, string>> {
        new KeyValuePair<string, string>("event", eventName),
        new KeyValuePair<string, string>("uid", playerIdStr ?? string.Empty),
        new KeyValuePair<string, string>("auth", auth ?? string.Empty),
        new KeyValuePair<string, string>("level", (player.hasContent ? player.level : 0).ToString()),
        new KeyValuePair<string, string>("purchases", cache.purchases.ToString()),
        new KeyValuePair<string, string>("summa", cache.purchasedDiamonds.ToString()),
        new KeyValuePair<string, string>("itime", GameConfig.installationTimeUtc.ToUnixTime().ToString()),
        new KeyValuePair<string, string>("ttime", cache.newGameTimeUtc.ToUnixTime().ToString()),
        new KeyValuePair<string, string>("rtime", cache.registerTimeUtc.ToUnixTime().ToString())
      };

      // Every event is sent with the action "track" to the tracking project's server list, signed
      // with its secret.
      return new WapSmsKeyRequest(
        GameConfig.server.trackProject,
        GameConfig.server.GetTrackServers(),
        GameConfig.server.trackSecret,
        "track",
        parameters
      );
    }
  }
}
