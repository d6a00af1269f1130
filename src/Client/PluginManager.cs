using System;
using System.Collections.Generic;
using System.Reflection;

namespace Client
{
	/// <summary>
	/// Base of the managers that talk to a native plugin (store, push, tracking, audio...). A call
	/// goes by plugin name and call name to the plugin's native side (Plugins.NativeHost, which
	/// records it); what it answers comes back through Callback, as a native plugin's message would.
	/// </summary>
	public class PluginManager : State
	{
		/// <summary>
		/// The platform kinds, by the name plugin managers use for them.
		/// </summary>
		public static class ApplicationPlatform
		{
			public const MagicPlatform MOBILE = MagicPlatform.MOBILE;
		}

		/// <summary>
		/// The fields of the last message the plugin sent back; null once handled.
		/// </summary>
		public string[] ReturnParams { get; set; }

		/// <summary>
		/// Calls the plugin's native side (the host stand-in, which records the call); returns
		/// its answer, or null when it sends nothing back.
		/// </summary>
		public static string Send(string plugin, string call, params string[] args)
		{
			return Plugins.NativeHost.Call(plugin, call, args);
		}

		protected virtual string GetPluginName()
		{
			return this.GetType().Name;
		}

		/// <summary>
		/// Calls the plugin; the message its host sends back goes to Callback.
		/// </summary>
		public virtual void Execute(string call, params string[] args)
		{
			string message = PluginManager.Send(this.GetPluginName(), call, args);
			// Off a device no native side acts on an unanswered call: the manager answers it itself.
			if (message == null && Logger.GetPlatform() != MagicPlatform.MOBILE)
			{
				this.ForgeCall(call, out message, args);
			}
			if (message != null)
			{
				this.Deliver(message);
			}
		}

		/// <summary>
		/// Hands a plugin message to the most derived method named Callback, as the engine's
		/// message sending does.
		/// </summary>
		private void Deliver(string message)
		{
			MethodInfo method = null;
			for (Type type = this.GetType(); method == null; type = type.BaseType)
			{
				method = type.GetMethod("Callback", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new Type[] { typeof(string) }, null);
			}
			method.Invoke(this, new object[] { message });
		}

		/// <summary>
		/// Calls a function of the plugin's Java side (Android).
		/// </summary>
		public void CallJavaFunctionPush(string function, params string[] args)
		{
			this.Execute(function, args);
		}

		/// <summary>
		/// Answers a call in place of a missing host: message is what the plugin would send back
		/// (null for nothing), the result what the call would return. By default it answers nothing.
		/// </summary>
		protected virtual string ForgeCall(string functionName, out string message, params string[] args)
		{
			message = null;
			return null;
		}

		/// <summary>
		/// A message from the plugin: its ';'-separated fields become ReturnParams.
		/// </summary>
		protected virtual void Callback(string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				this.ReturnParams = message.Split(';');
			}
		}

		public bool HasReturnParams()
		{
			return this.ReturnParams != null && this.ReturnParams.Length > 0;
		}

		/// <summary>
		/// The plugin needs a native host, and none is here (the host stand-in serves every plugin).
		/// </summary>
		public bool IsPlatformDependent()
		{
			return false;
		}

		public void ReportUnavailable()
		{
			Logger.LogWarning(LogCat.PLUGINS, this.GetPluginName() + " is not available on this platform");
		}

		/// <summary>
		/// Entering the tree registers the manager: it takes the messages its host sends on its own,
		/// sets itself up and, if it tracks, listens.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			Plugins.NativeHost.Receivers[this.GetPluginName()] = this.Deliver;
			this.Setup();
			this.RegisterTrackingListener();
		}

		/// <summary>Each message of the node tree reaches the manager as a tracking event.</summary>
		public override void HandleEvent(object message, ref bool handled)
		{
			base.HandleEvent(message, ref handled);
			this.TrackEvent(message, ref handled);
		}

		/// <summary>
		/// Prepares the manager once it is registered; managers that need setup override it.
		/// </summary>
		public virtual void Setup()
		{
		}

		public virtual void RegisterTrackingListener()
		{
		}

		/// <summary>
		/// A tracking event from the node tree; plugin managers that track override it.
		/// </summary>
		public virtual void TrackEvent(object message, ref bool wasHandled)
		{
		}

		public bool aR()
		{
			return this.HasReturnParams();
		}
	}
}
