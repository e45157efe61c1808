// Stand-in for the device's Java plug-ins (com.belsafen.tech.*, the Unity player activity, java.util):
// the utilities answer from the settings (version, package name, data folder), the licence check always refuses,
// billing answers unpaid (the products asked for are listed, without a price; every purchase fails as billing unavailable),
// the service plug-ins answer as PlatformPlugins.cs says, and every other call returns its type's default.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	public static partial class AndroidPlugins
	{
		static readonly Dictionary<string, object> s_Statics = new Dictionary<string, object>();
		static readonly Dictionary<string, object> s_Results = new Dictionary<string, object>();
		static int s_NextId;

		/// <summary>Every URL the game asked the device to open.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		internal static void Reset()
		{
			s_Statics.Clear();
			s_Results.Clear();
			OpenedUrls.Clear();
			ResetServices();
		}

		static AndroidJavaObject Obj(string className, params (string, object)[] fields)
		{
			var d = new Dictionary<string, object>();
			foreach (var f in fields) d[f.Item1] = f.Item2;
			return new AndroidJavaObject(className, d);
		}

		internal static object GetStatic(string className, string field, Type type)
		{
			if (className == "com.unity3d.player.UnityPlayer" && field == "currentActivity")
				return Obj("android.app.Activity");
			object v;
			return s_Statics.TryGetValue(className + "." + field, out v) ? v : null;
		}

		internal static void SetStatic(string className, string field, object value)
		{
			s_Statics[className + "." + field] = value;
		}

		/// <summary>Delivers a plug-in callback as Android does: UnitySendMessage to a named GameObject on a later frame.</summary>
		static string Notify(string gameObject, string method, object result)
		{
			var id = "notification-" + (++s_NextId);
			s_Results[id] = result;
			EngineLoop.Post(() =>
			{
				var go = GameObject.Find(gameObject);
				if (go != null) go.SendMessage(method, id, SendMessageOptions.DontRequireReceiver);
			});
			return id;
		}

		static object Result(object[] args)
		{
			object r;
			return args.Length > 0 && args[0] is string && s_Results.TryGetValue((string)args[0], out r) ? r : null;
		}

		internal static object Call(AndroidJavaObject self, string method, object[] args, Type returnType)
		{
			switch (self.m_ClassName + "." + method)
			{
				case "com.belsafen.tech.util.Utilities.openUrl":
					OpenedUrls.Add((string)args[0]);
					Debug.Log("OpenURL: " + args[0]);
					return true;
				case "com.belsafen.tech.util.Utilities.getPackageName":
					return EngineLoop.Settings.AppId;
				case "com.belsafen.tech.util.Utilities.getVersionString":
					return EngineLoop.Settings.Version;
				case "com.belsafen.tech.util.Utilities.isDummyNull":
					return args.Length == 0 || args[0] == null;
				case "android.app.Activity.getFilesDir":
					return Obj("java.io.File", ("path", EngineLoop.Settings.DataPath));
				case "java.io.File.getPath":
					return self.Get<string>("path");
				// Keys must be strings here and a null key throws, unlike java.util.HashMap, which
				// takes any key including null; like it, put returns the value the key held
				// before, or null.
				case "java.util.HashMap.put":
					object old;
					self.m_Fields.TryGetValue((string)args[0], out old);
					self.m_Fields[(string)args[0]] = args[1];
					return old;
				case "com.belsafen.tech.googleplay.GooglePlayLicensing.checkLicense":
					return Notify("PPGooglePlayLicensingManager", "_PPGooglePlay_Callback_LicensingCheck", Obj("LicenseCheckResult", ("status", -1)));
				case "com.belsafen.tech.googleplay.GooglePlayLicensing.getCheckLicenseResult":
					return Result(args);
				case "com.belsafen.tech.googleplay.BillingManager.getInstance":
					return Obj("com.belsafen.tech.googleplay.BillingManager");
				case "com.belsafen.tech.googleplay.BillingManager.canMakePurchases":
					return true;
				case "com.belsafen.tech.googleplay.BillingManager.requestProducts":
					var products = Array.ConvertAll((string[])args[0], id => Obj("com.android.billingclient.api.SkuDetails",
						("productId", id), ("title", id), ("priceText", string.Empty), ("priceValue", 0.0), ("priceCurrency", string.Empty)));
					return Notify("PPGoogleBillingManager", "_PPGoogleBilling_Callback_RequestProducts", products);
				case "com.belsafen.tech.googleplay.BillingManager.purchaseProduct":
					Notify("PPGoogleBillingManager", "_PPGoogleBilling_Callback_PurchaseProductError", Obj("BillingError", ("errorCode", 3)));
					return null;
				case "com.belsafen.tech.googleplay.BillingManager.getResult":
					return Result(args);
			}
			bool answered;
			var answer = CallService(self, method, args, out answered);
			if (answered) return answer;
			if (returnType == typeof(void) || !returnType.IsValueType) return null;
			return Activator.CreateInstance(returnType);
		}
	}
}
