// Stand-in for the BepInEx mod loader (written for this project's host, not the real loader):
// the chainloader that finds the plug-ins in BepInEx/plugins and starts them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    /// <summary>Loads and starts the plug-ins; PluginInfos lists those started, by GUID.</summary>
    public static class Chainloader
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>
        /// The stand-in's driver: loads every DLL in Paths.PluginPath, orders the plug-ins found so
        /// that the dependencies present start first, and adds each to one "BepInEx_Manager"
        /// GameObject (its Awake runs then). A plug-in whose hard dependency is missing is skipped.
        /// </summary>
        public static void Start()
        {
            var found = new Dictionary<string, PluginInfo>();
            var files = Directory.Exists(Paths.PluginPath)
                ? Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
            foreach (string file in files)
            {
                Type[] types;
                try { types = Assembly.LoadFrom(file).GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                catch (Exception e) { Log.LogError("Couldn't load " + file + ": " + e.Message); continue; }
                foreach (var type in types)
                {
                    if (!type.IsClass || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                    var info = PluginInfo.For(type);
                    if (info == null) continue;
                    if (found.ContainsKey(info.Metadata.GUID) || PluginInfos.ContainsKey(info.Metadata.GUID))
                        Log.LogWarning("Skipping " + info + " in " + file + ": a plug-in with GUID " + info.Metadata.GUID + " is already there.");
                    else found.Add(info.Metadata.GUID, info);
                }
            }

            // Depth-first: every dependency that is present goes before the plug-in that names it.
            var order = new List<PluginInfo>();
            var visited = new HashSet<string>();
            void Visit(PluginInfo info)
            {
                if (!visited.Add(info.Metadata.GUID)) return;
                foreach (var dependency in info.Dependencies)
                    if (found.TryGetValue(dependency.DependencyGUID, out var first)) Visit(first);
                order.Add(info);
            }
            foreach (var info in found.Values) Visit(info);

            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            foreach (var info in order)
            {
                var missing = info.Dependencies.Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0
                    && !PluginInfos.ContainsKey(d.DependencyGUID)).Select(d => d.DependencyGUID).ToList();
                if (missing.Count > 0)
                {
                    Log.LogError("Could not load [" + info + "] because it needs " + string.Join(", ", missing) + ", which is missing.");
                    continue;
                }
                Log.LogInfo("Loading [" + info + "]");
                // Listed first, so the plug-in and those after it find it while they start.
                PluginInfos[info.Metadata.GUID] = info;
                try
                {
                    info.Instance = (BaseUnityPlugin)manager.AddComponent(info.Type);
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(info.Metadata.GUID);
                    Log.LogError("Error loading [" + info + "]: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e));
                }
            }
            Log.LogMessage("Chainloader startup complete");
        }
    }
}
