// Stand-in for the Android framework's resources and application context (Mono.Android): the ids the build
// gave the app's resources, found through the Resource class it generated (the assembly marked with
// ResourceDesigner), the layout files (carried in that assembly), the layout inflater service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.Content
{
    public partial class Context
    {
        public const string LayoutInflaterService = "layout_inflater";

        public Res.Resources Resources => Res.Resources.App;

        public Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? new Views.LayoutInflater(this) : null;
    }
}

namespace Android.Content.Res
{
    public sealed class Resources
    {
        static Resources app;
        readonly Assembly assembly;
        // The app's resources: type (layout, id, drawable), name, id.
        readonly List<(string Type, string Name, int Id)> table;

        internal static Resources App => app ??= new Resources();

        Resources()
        {
            var (designer, owner) = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => (a.GetCustomAttribute<Runtime.ResourceDesignerAttribute>(), a)).First(d => d.Item1?.IsApplication == true);
            assembly = owner;
            table = owner.GetType(designer.FullName).GetNestedTypes()
                .SelectMany(t => t.GetFields().Where(f => f.IsLiteral).Select(f => (t.Name.ToLowerInvariant(), f.Name, (int)f.GetValue(null))))
                .ToList();
        }

        public string GetResourceEntryName(int resid) => table.First(e => e.Id == resid).Name;

        public int GetIdentifier(string name, string defType, string defPackage) => table.FirstOrDefault(e => e.Type == defType && e.Name == name).Id;

        public XElement GetLayout(int id)
        {
            using (var stream = assembly.GetManifestResourceStream("layout/" + GetResourceEntryName(id) + ".xml"))
                return XElement.Load(stream);
        }
    }
}

namespace Android.App
{
    /// <summary>The app's process, whose context lives as long as it does.</summary>
    public class Application : Content.Context
    {
        public static Content.Context Context { get; } = new Application();
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) => FullName = fullName;

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Brings the ids of libraries' resources in line with the app's; no library here has any.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
