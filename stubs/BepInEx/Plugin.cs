// Stand-in for BepInEx's plug-in model: the attributes, BaseUnityPlugin (Logger, Config, Info), Paths, and a
// Chainloader that loads the plug-in classes of the assemblies in a folder onto one manager GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// The flags are dropped, so a missing hard dependency never stops a plug-in from loading
        /// here, whereas BepInEx skips a plug-in whose hard dependency is absent.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; }
        public string DependencyGUID { get; }
    }

    public class PluginInfo
    {
        public BaseUnityPlugin Instance { get; internal set; }
        public string Location { get; internal set; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
        public static string PluginPath { get; set; } = Path.Combine("BepInEx", "plugins");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Bootstrap.Chainloader.PluginInfos.TryGetValue(metadata.GUID, out PluginInfo info)
                ? info : new PluginInfo { Location = GetType().Assembly.Location };
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false);
        }

        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static GameObject ManagerObject { get; private set; }

        /// <summary>Loads, in dependency order, the BaseUnityPlugin classes of the assemblies in the folder that
        /// reference BepInEx and whose metadata the filter accepts, as components of one manager object.</summary>
        public static void Start(string pluginFolder, Func<BepInPlugin, bool> filter = null)
        {
            PluginInfos.Clear();
            ManagerObject = new GameObject("BepInEx_Manager");
            var found = new List<(Type Type, BepInPlugin Metadata)>();
            foreach (string path in Directory.GetFiles(pluginFolder, "*.dll").OrderBy(p => p, StringComparer.Ordinal))
            {
                if (!ReferencesBepInEx(path)) continue;
                string name = AssemblyName.GetAssemblyName(path).Name;
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name)
                    ?? Assembly.LoadFrom(path);
                foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata != null && (filter == null || filter(metadata))) found.Add((type, metadata));
                }
            }
            var present = new HashSet<string>(found.Select(p => p.Metadata.GUID));
            while (found.Count > 0)
            {
                // A plug-in loads after the plug-ins it depends on that are present.
                (Type type, BepInPlugin metadata) = found.FirstOrDefault(p => p.Type.GetCustomAttributes<BepInDependency>()
                    .All(d => !present.Contains(d.DependencyGUID) || PluginInfos.ContainsKey(d.DependencyGUID)));
                if (type == null) (type, metadata) = found[0];
                found.RemoveAll(p => p.Type == type);
                var info = new PluginInfo { Location = type.Assembly.Location };
                PluginInfos[metadata.GUID] = info;
                System.Console.WriteLine($"[Info:BepInEx] Loading [{metadata.Name} {metadata.Version}]");
                info.Instance = (BaseUnityPlugin)ManagerObject.AddComponent(type);
            }
        }

        private static bool ReferencesBepInEx(string path)
        {
            try
            {
                using var stream = File.OpenRead(path);
                using var pe = new PEReader(stream);
                if (!pe.HasMetadata) return false;
                MetadataReader md = pe.GetMetadataReader();
                return md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == "BepInEx");
            }
            catch (BadImageFormatException) { return false; }
        }
    }
}
