// Stand-in for the BepInEx plug-in loader: the plugin attribute, the base class with its logger.
using System;
using System.Reflection;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		public string Name;
		public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
	}

	public class BaseUnityPlugin : UnityEngine.MonoBehaviour
	{
		protected Logging.ManualLogSource Logger { get; }
		protected BaseUnityPlugin() => Logger = new(GetType().GetCustomAttribute<BepInPlugin>().Name);
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		public string SourceName;
		public ManualLogSource(string sourceName) => SourceName = sourceName;
		/// <summary>
		/// Prints straight to the console, where BepInEx's log source instead hands entries to its
		/// registered listeners.
		/// </summary>
		public void LogInfo(object data) => Console.WriteLine($"[Info:{SourceName}] {data}");
		public void LogError(object data) => Console.WriteLine($"[Error:{SourceName}] {data}");
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile
	{
	}
}
