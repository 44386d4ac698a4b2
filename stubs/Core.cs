// Stand-in for the host's add-in core (ICSharpCode.Core): the add-in tree read from a .addin
// file, menus and toolbars built from its paths with their commands, conditions and submenu
// builders, string resources, message boxes and logging.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace ICSharpCode.Core
{
    public abstract class AbstractMenuCommand
    {
        public object Owner { get; set; }
        public abstract void Run();
    }

    public interface IConditionEvaluator
    {
        bool IsValid(object caller, Condition condition);
    }

    public interface ISubmenuBuilder
    {
        ToolStripItem[] BuildSubmenu(Codon codon, object owner);
    }

    /// <summary>A named condition around items; action Disable turns them off while it fails.</summary>
    public class Condition
    {
        public Condition(string name, string action) { Name = name; Action = action; }
        public string Name { get; private set; }
        public string Action { get; private set; }

        public bool IsValid(object caller)
        {
            return AddInTree.Evaluators[Name].IsValid(caller, this);
        }
    }

    /// <summary>One element of a path: its attributes, the conditions around it and its child elements.</summary>
    public class Codon
    {
        internal Codon(XmlElement element, List<Condition> conditions)
        {
            Name = element.Name;
            Element = element;
            Conditions = conditions.ToArray();
            Children = AddInTree.ReadCodons(element, conditions);
        }

        public string Name { get; private set; }
        internal XmlElement Element { get; private set; }
        internal Condition[] Conditions { get; private set; }
        internal List<Codon> Children { get; private set; }

        public string this[string attribute]
        {
            get { return Element.HasAttribute(attribute) ? Element.GetAttribute(attribute) : null; }
        }
    }

    public static class AddInTree
    {
        static readonly Dictionary<string, List<Codon>> s_Paths = new Dictionary<string, List<Codon>>();
        static readonly List<Assembly> s_Assemblies = new List<Assembly>();
        internal static readonly Dictionary<string, IConditionEvaluator> Evaluators = new Dictionary<string, IConditionEvaluator>();

        /// <summary>Loads one .addin file: its imported assemblies, condition evaluators and paths.</summary>
        public static void Load(string addInFile)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(addInFile);
            foreach (XmlElement import in doc.DocumentElement.SelectNodes("Runtime/Import"))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addInFile)), import.GetAttribute("assembly")));
                s_Assemblies.Add(assembly);
                foreach (XmlElement evaluator in import.SelectNodes("ConditionEvaluator"))
                    Evaluators[evaluator.GetAttribute("name")] = (IConditionEvaluator)CreateObject(evaluator.GetAttribute("class"));
            }
            // A later Path element with the same name replaces the earlier list here, and codons
            // keep their document order; ICSharpCode.Core instead merges a path's codons from all
            // add-ins and orders them by their insertbefore and insertafter attributes.
            foreach (XmlElement path in doc.DocumentElement.SelectNodes("Path"))
                s_Paths[path.GetAttribute("name")] = ReadCodons(path, new List<Condition>());
        }

        internal static List<Codon> ReadCodons(XmlElement parent, List<Condition> conditions)
        {
            List<Codon> codons = new List<Codon>();
            foreach (XmlElement e in parent.SelectNodes("*"))
            {
                if (e.Name == "Condition")
                {
                    List<Condition> inner = new List<Condition>(conditions);
                    inner.Add(new Condition(e.GetAttribute("name"), e.GetAttribute("action")));
                    codons.AddRange(ReadCodons(e, inner));
                }
                else
                {
                    codons.Add(new Codon(e, conditions));
                }
            }
            return codons;
        }

        public static bool ExistsTreeNode(string path)
        {
            return s_Paths.ContainsKey(path);
        }

        internal static List<Codon> GetCodons(string path)
        {
            List<Codon> codons;
            return s_Paths.TryGetValue(path, out codons) ? codons : new List<Codon>();
        }

        internal static object CreateObject(string className)
        {
            foreach (Assembly assembly in s_Assemblies)
            {
                Type type = assembly.GetType(className);
                if (type != null)
                    return Activator.CreateInstance(type);
            }
            throw new TypeLoadException("Class not found: " + className);
        }
    }

    /// <summary>Makes tool strip items from codons; each item keeps its codon and owner to update Enabled.</summary>
    static class ItemFactory
    {
        class ItemInfo
        {
            public Codon Codon;
            public object Owner;
        }

        internal static ToolStripItem[] CreateItems(object owner, List<Codon> codons, bool toolbar)
        {
            return codons.ConvertAll(c => CreateItem(owner, c, toolbar)).ToArray();
        }

        static ToolStripItem CreateItem(object owner, Codon codon, bool toolbar)
        {
            ToolStripItem item;
            switch (codon["type"])
            {
                case "Separator":
                    item = new ToolStripSeparator();
                    break;
                // In this stub a builder's items go into a drop-down of their own, behind a
                // disabled placeholder until it first opens; in ICSharpCode.Core the items a
                // Builder codon returns are placed inline in the surrounding menu.
                case "Builder":
                    ISubmenuBuilder builder = (ISubmenuBuilder)AddInTree.CreateObject(codon["class"]);
                    ToolStripDropDownItem dropDown = NewDropDown(toolbar);
                    dropDown.DropDownItems.Add(new ToolStripMenuItem { Enabled = false });
                    dropDown.DropDownOpening += delegate
                    {
                        dropDown.DropDownItems.Clear();
                        ToolStripItem[] items = builder.BuildSubmenu(codon, owner);
                        if (items != null)
                            dropDown.DropDownItems.AddRange(items);
                    };
                    item = dropDown;
                    break;
                case "Menu":
                    ToolStripDropDownItem menu = NewDropDown(toolbar);
                    menu.DropDownItems.AddRange(CreateItems(owner, codon.Children, false));
                    menu.DropDownOpening += delegate { Update(menu.DropDownItems); };
                    item = menu;
                    break;
                default:
                    // The command is made first, so a command class that registers resources has
                    // done so before its label is read.
                    AbstractMenuCommand command = (AbstractMenuCommand)AddInTree.CreateObject(codon["class"]);
                    command.Owner = owner;
                    item = toolbar ? (ToolStripItem)new ToolStripButton() : new ToolStripMenuItem();
                    item.Click += delegate { command.Run(); };
                    break;
            }
            item.Name = codon["id"];
            item.Text = ResourceService.Parse(codon["label"]);
            item.Tag = new ItemInfo { Codon = codon, Owner = owner };
            Update(item);
            return item;
        }

        static ToolStripDropDownItem NewDropDown(bool toolbar)
        {
            return toolbar ? (ToolStripDropDownItem)new ToolStripDropDownButton() : new ToolStripMenuItem();
        }

        internal static void Update(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
                Update(item);
        }

        static void Update(ToolStripItem item)
        {
            ItemInfo info = item.Tag as ItemInfo;
            if (info != null)
                item.Enabled = Array.TrueForAll(info.Codon.Conditions, c => c.Action != "Disable" || c.IsValid(info.Owner));
        }
    }

    public static class MenuService
    {
        /// <summary>A context menu of the path's items, their Enabled updated each time it opens.</summary>
        public static ContextMenuStrip CreateContextMenu(object owner, string path)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.AddRange(CreateMenuItems(owner, path));
            menu.Opening += delegate { ItemFactory.Update(menu.Items); };
            return menu;
        }

        internal static ToolStripItem[] CreateMenuItems(object owner, string path)
        {
            return ItemFactory.CreateItems(owner, AddInTree.GetCodons(path), false);
        }
    }

    public static class ToolbarService
    {
        /// <summary>One tool strip per codon of the path, or null when the path is missing; the host updates them when idle.</summary>
        public static ToolStrip[] CreateToolbars(object owner, string path)
        {
            if (!AddInTree.ExistsTreeNode(path))
                return null;
            return AddInTree.GetCodons(path).ConvertAll(codon =>
            {
                ToolStrip strip = new ToolStrip();
                strip.Items.AddRange(ItemFactory.CreateItems(owner, codon.Children, true));
                EventHandler idle = delegate { UpdateToolbar(strip); };
                Application.Idle += idle;
                strip.Disposed += delegate { Application.Idle -= idle; };
                return strip;
            }).ToArray();
        }

        public static void UpdateToolbar(ToolStrip toolStrip)
        {
            ItemFactory.Update(toolStrip.Items);
        }
    }

    /// <summary>Strings and images from the registered resources, then the host's own strings; a missing key throws.</summary>
    public static class ResourceService
    {
        static readonly List<ResourceManager> s_Managers = new List<ResourceManager>();
        static readonly Dictionary<string, string> s_HostStrings = new Dictionary<string, string>
        {
            { "Global.OKButtonText", "确定" },
            { "Global.CancelButtonText", "取消" },
        };
        static string s_Language = "zh-CN";

        public static event EventHandler LanguageChanged;

        public static string Language
        {
            get { return s_Language; }
            set
            {
                // In this stub setting the language only stores it and raises LanguageChanged;
                // lookups never read it, since each ResourceManager uses the thread's UI culture,
                // while ICSharpCode.Core loads the chosen language's resources.
                s_Language = value;
                if (LanguageChanged != null)
                    LanguageChanged(null, EventArgs.Empty);
            }
        }

        public static void RegisterStrings(string baseResourceName, Assembly assembly)
        {
            s_Managers.Add(new ResourceManager(baseResourceName, assembly));
        }

        public static string GetString(string name)
        {
            string text;
            if (s_HostStrings.TryGetValue(name, out text))
                return text;
            foreach (ResourceManager manager in s_Managers)
            {
                text = manager.GetString(name);
                if (text != null)
                    return text;
            }
            throw new KeyNotFoundException("Resource not found: " + name);
        }

        public static Bitmap GetBitmap(string name)
        {
            foreach (ResourceManager manager in s_Managers)
            {
                Bitmap bitmap = manager.GetObject(name) as Bitmap;
                if (bitmap != null)
                    return bitmap;
            }
            throw new KeyNotFoundException("Bitmap not found: " + name);
        }

        /// <summary>Replaces each ${res:Key} with its string.</summary>
        internal static string Parse(string text)
        {
            return text == null ? null : Regex.Replace(text, @"\$\{res:([^}]+)\}", m => GetString(m.Groups[1].Value));
        }
    }

    public static class MessageService
    {
        public static void ShowError(string message)
        {
            MessageBox.Show(message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static bool AskQuestion(string question)
        {
            return MessageBox.Show(question, "问题", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }

    public static class LoggingService
    {
        public static void Error(object message)
        {
            Console.Error.WriteLine("ERROR: " + message);
        }
    }

    public static class FileUtility
    {
        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }
    }
}
