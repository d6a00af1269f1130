// Stands in for the native side of the plugins (stores, social sign-in, push, analytics, web view, mail, audio, licence server, launcher).
using System;
using System.Collections.Generic;
using System.Text;

namespace Plugins
{
	/// <summary>
	/// Where every native plugin call ends. Each call is recorded in Calls; the answer is the
	/// message the plugin sends back (null for none), chosen by plugin and call name. A store
	/// answers unpaid, the licence server refuses, social sign-in gives the user named in the
	/// settings below, push gives a token and delivers the pushes it is given, the audio plugin reports the mute switch, the web view reports its page closed, everything else only acknowledges. A test can set the
	/// answer of any call with SetAnswer.
	/// </summary>
	public static class NativeHost
	{
		public sealed class PluginCall
		{
			public readonly string Plugin;

			public readonly string Call;

			public readonly string[] Args;

			public PluginCall(string plugin, string call, string[] args)
			{
				this.Plugin = plugin;
				this.Call = call;
				this.Args = args;
			}

			public override string ToString()
			{
				return this.Plugin + "." + this.Call + "(" + string.Join(",", this.Args) + ")";
			}
		}

		/// <summary>Every call made so far, oldest first.</summary>
		public static readonly List<PluginCall> Calls = new List<PluginCall>();

		/// <summary>The user social sign-in signs in.</summary>
		public static string SocialUserId = "100000000000001";

		public static string SocialUserName = "Test User";

		public static string SocialAccessToken = "local-access-token";

		/// <summary>The token push registration gives.</summary>
		public static string PushToken = "local-push-token";

		/// <summary>The price the store gives each product it lists, in the store's own format.</summary>
		public static string ProductPrice = "$0.99";

		/// <summary>Whether the device's mute switch is on (the audio plugin reports it).</summary>
		public static bool DeviceMuted;

		/// <summary>What the launcher reports for each key (game, edition, installation, ...).</summary>
		public static readonly Dictionary<string, string> LauncherValues = new Dictionary<string, string>();

		/// <summary>True while the social user is signed in.</summary>
		public static bool SocialSignedIn;

		private static readonly Dictionary<string, string> answers = new Dictionary<string, string>();

		/// <summary>Where each plugin takes the messages its host sends on its own, by plugin name.</summary>
		public static readonly Dictionary<string, Action<string>> Receivers = new Dictionary<string, Action<string>>();

		private static int pushesReceived;

		/// <summary>The push service delivers a received push ("TITLE;TEXT") to the push plugin; false before the game has one.</summary>
		public static bool ReceivePush(string push)
		{
			Action<string> receiver;
			if (!NativeHost.Receivers.TryGetValue("PushMessagePlugin", out receiver))
			{
				return false;
			}
			receiver("receive;" + ++NativeHost.pushesReceived + ";" + push);
			return true;
		}

		/// <summary>Makes plugin.call answer with the given message from now on (null: the default); not the licence server.</summary>
		public static void SetAnswer(string plugin, string call, string answer)
		{
			if (answer == null)
			{
				NativeHost.answers.Remove(plugin + "." + call);
			}
			else
			{
				NativeHost.answers[plugin + "." + call] = answer;
			}
		}

		public static string Call(string plugin, string call, params string[] args)
		{
			NativeHost.Calls.Add(new PluginCall(plugin, call, args ?? new string[0]));
			string answer;
			// The licence server's refusal is not one a test can change.
			if (plugin != "LicensePlugin" && NativeHost.answers.TryGetValue(plugin + "." + call, out answer))
			{
				return answer;
			}
			switch (plugin)
			{
			case "IabAndroidPlugin":
			case "IabIosPlugin":
			case "IabFacebookPlugin":
				return NativeHost.Store(call, args);
			case "LicensePlugin":
				return "notLicensed;" + call;
			case "FbPlugin":
				return NativeHost.Social(call);
			case "PushMessagePlugin":
				return call == "register" ? "register;" + NativeHost.PushToken : null;
			case "WebViewPlugin":
				// The user closes the page at once.
				return call == "Open" ? "close;" : null;
			case "AudioPlugin":
				return call == "Init" ? "sound;" + (NativeHost.DeviceMuted ? "muted" : "unmuted") : null;
			case "Launcher":
				string value;
				return NativeHost.LauncherValues.TryGetValue(args[0], out value) ? value : string.Empty;
			}
			return null;
		}

		/// <summary>
		/// A store that lists the products it is asked about at the settings' price, owned by nobody, and takes no payment.
		/// </summary>
		private static string Store(string call, string[] args)
		{
			switch (call)
			{
			case "init":
			case "getProducts":
				StringBuilder products = new StringBuilder("getProducts");
				string[] list = args.Length > 1 ? args[1].Split(';') : new string[0];
				for (int i = 0; i + 1 < list.Length; i += 2)
				{
					// id;price;title;description;owned: the price is what the shop's buy button shows.
					string entry = list[i] + ";" + NativeHost.ProductPrice + ";" + list[i] + ";;0";
					products.Append(";" + Convert.ToBase64String(Encoding.UTF8.GetBytes(entry)));
				}
				return products.ToString();
			case "purchase":
				return "error;paymentnotavailable";
			}
			return call + ";";
		}

		private static string Social(string call)
		{
			switch (call)
			{
			case "login":
				NativeHost.SocialSignedIn = true;
				return "login;" + NativeHost.SocialUserId;
			case "logout":
				NativeHost.SocialSignedIn = false;
				return "logout;";
			case "getUserInfo":
				// Signed out, the service first signs in the user of the settings (its login dialog).
				NativeHost.SocialSignedIn = true;
				return "getUserInfo;" + NativeHost.SocialUserId + ";" + NativeHost.SocialUserName + ";" + NativeHost.SocialAccessToken;
			}
			return call + ";";
		}
	}
}
