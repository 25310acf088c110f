// Stand-in for the host's string loading: ids are looked up in the string tables that the loaded assemblies ship.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Elnolin.Sdk.Resources
{
    public static class StringLoader
    {
        private static readonly Dictionary<Assembly, ResourceManager[]> tables = new Dictionary<Assembly, ResourceManager[]>();

        /// <summary>The string of the id from the first table that has it; the id itself where none has.</summary>
        public static string LoadString(string id)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic))
            {
                foreach (var table in Tables(assembly))
                {
                    var text = table.GetString(id);
                    if (text != null)
                    {
                        return text;
                    }
                }
            }

            return id;
        }

        private static ResourceManager[] Tables(Assembly assembly)
        {
            lock (tables)
            {
                ResourceManager[] found;
                if (!tables.TryGetValue(assembly, out found))
                {
                    found = assembly.GetManifestResourceNames()
                        .Where(name => name.EndsWith(".Strings.resources", StringComparison.Ordinal))
                        .Select(name => new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly))
                        .ToArray();
                    tables.Add(assembly, found);
                }

                return found;
            }
        }
    }

    /// <summary>A description read from the string tables by its id.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        public LocalizableDescriptionAttribute(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        public override string Description
        {
            get { return StringLoader.LoadString(Id); }
        }
    }
}
