// Stand-in for the BepInEx mod loader (written for this project's host, not the real loader):
// the plug-in base class, the plug-in attributes and PluginInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Names a plug-in class: its unique GUID, display name and version.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
    }

    /// <summary>Another plug-in that must (hard) or should, when present (soft), start first.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    /// <summary>What the chainloader knows about one plug-in.</summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; } = new BepInDependency[0];

        internal Type Type;

        internal static PluginInfo For(Type type)
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
            if (metadata == null) return null;
            return new PluginInfo
            {
                Metadata = metadata,
                Dependencies = type.GetCustomAttributes(typeof(BepInDependency), true).Cast<BepInDependency>().ToArray(),
                Type = type,
            };
        }

        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }

    /// <summary>Base class of every plug-in: gives it a log source and its config file.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var type = GetType();
            // The chainloader adds the info before it creates the component; a plug-in made some
            // other way gets its own.
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin))
                ?? throw new InvalidOperationException(type.FullName + " has no BepInPlugin attribute.");
            if (!Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) || info.Type != type)
                info = PluginInfo.For(type);
            info.Instance = this;
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
        }
    }
}
