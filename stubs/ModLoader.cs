/*
 * Stand-in for RimWorld's API: loads a mod folder the way the game does. Each element of an xml
 * file below Defs/ is a def of that type; child elements set fields of the same name, <li> items
 * fill lists, Class="..." picks a subclass, and def fields are resolved by defName once every def
 * is read. An unknown def is logged as an error; an unknown type or field stops the load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Verse
{
    public record ModMetaData(string name, string packageId);

    public static class LoadedModManager
    {
        private static Assembly modAssembly;
        private static readonly List<Action> crossRefs = new List<Action>();

        /// <summary>
        /// Loads the game's own defs, then those of the mod in the nearest folder at or above
        /// searchFrom that holds About/About.xml.
        /// </summary>
        public static ModMetaData LoadMod(string searchFrom, Assembly assembly)
        {
            string modRoot = searchFrom;
            while (!File.Exists(Path.Combine(modRoot, "About", "About.xml")))
            {
                modRoot = Path.GetDirectoryName(modRoot.TrimEnd(Path.DirectorySeparatorChar));
            }
            modAssembly = assembly;
            CoreDefs.Load();

            XElement about = XElement.Load(Path.Combine(modRoot, "About", "About.xml"));

            foreach (string file in Directory.GetFiles(Path.Combine(modRoot, "Defs"), "*.xml", SearchOption.AllDirectories).OrderBy(f => f))
            {
                foreach (XElement node in XElement.Load(file).Elements())
                {
                    Type defType = ResolveType(node.Name.LocalName);
                    object def = Read(node, defType);
                    typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("Add").Invoke(null, new[] { def });
                }
            }

            crossRefs.ForEach(resolve => resolve());
            crossRefs.Clear();
            return new ModMetaData((string)about.Element("name"), (string)about.Element("packageId"));
        }

        private static Type ResolveType(string name)
        {
            return new[] { modAssembly, typeof(Def).Assembly }.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name);
        }

        private static object Read(XElement node, Type type)
        {
            string className = (string)node.Attribute("Class");
            if (className != null)
            {
                type = ResolveType(className) ?? type;
            }

            if (type == typeof(Type))
            {
                return ResolveType(node.Value.Trim()) ?? throw new TypeLoadException(node.Value);
            }
            if (type == typeof(string))
            {
                return node.Value;
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(node.Value.Trim(), type, CultureInfo.InvariantCulture);
            }

            object obj = Activator.CreateInstance(type);
            if (obj is IList list)
            {
                Type itemType = type.GetGenericArguments()[0];
                foreach (XElement li in node.Elements("li"))
                {
                    int index = list.Add(null);
                    SetValue(li, itemType, value => list[index] = value);
                }
                return obj;
            }

            foreach (XElement child in node.Elements())
            {
                FieldInfo field = type.GetField(child.Name.LocalName) ?? throw new MissingFieldException(type.Name, child.Name.LocalName);
                SetValue(child, field.FieldType, value => field.SetValue(obj, value));
            }
            return obj;
        }

        private static void SetValue(XElement node, Type type, Action<object> set)
        {
            if (!typeof(Def).IsAssignableFrom(type))
            {
                set(Read(node, type));
                return;
            }

            string defName = node.Value.Trim();
            crossRefs.Add(() =>
            {
                object def = typeof(DefDatabase<>).MakeGenericType(type).GetMethod("GetNamed").Invoke(null, new object[] { defName });
                set(def);
            });
        }
    }
}
