// Stand-in for the host workbench program: it reads the network, loads the add-in from its .addin
// file, and shows a form with the main menu from the add-in tree and a tab per view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;
using TORTAVIA.NetView.Module;

namespace NetViewHost
{
    public static class Program
    {
        public const string MainMenuPath = "/Workbench/MainMenu";

        [STAThread]
        public static void Main(string[] args)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string addIn = args.Length > 0 ? args[0]
                : Path.Combine(baseDir, "..", "..", "..", "..", "src", "bin", "Debug", "net48", "ServerAlarmLinkageAddin.addin");
            Start(addIn, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NetViewHost"));
            Application.Run(new WorkbenchForm());
        }

        /// <summary>Reads the network file beside the host, sets the user's config folder and loads the add-in.</summary>
        public static void Start(string addInFile, string configDirectory)
        {
            Directory.CreateDirectory(configDirectory);
            ModuleManager.Instance.Context.User.PropertyService.ConfigDirectory = configDirectory;
            ModuleManager.Instance.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Network.xml"));
            AddInTree.Load(addInFile);
        }
    }

    /// <summary>The workbench: main menu, a tab per view; closing it disposes the views.</summary>
    public class WorkbenchForm : Form, IWorkbench
    {
        readonly TabControl m_Tabs = new TabControl { Dock = DockStyle.Fill };
        readonly List<IViewContent> m_Views = new List<IViewContent>();

        class TabWindow : IWorkbenchWindow
        {
            public TabPage Page;
            public void SelectWindow() { ((TabControl)Page.Parent).SelectedTab = Page; }
        }

        public WorkbenchForm()
        {
            Text = "NetView";
            Size = new System.Drawing.Size(1000, 650);
            MenuStrip menu = new MenuStrip();
            menu.Items.AddRange(MenuService.CreateMenuItems(this, Program.MainMenuPath));
            Controls.Add(m_Tabs);
            Controls.Add(menu);
            MainMenuStrip = menu;
            WorkbenchSingleton.Workbench = this;
        }

        public ICollection<IViewContent> ViewContentCollection { get { return m_Views; } }

        public void ShowView(IViewContent content)
        {
            TabPage page = new TabPage(content.TitleName);
            content.Control.Dock = DockStyle.Fill;
            page.Controls.Add(content.Control);
            content.TitleNameChanged += delegate { page.Text = content.TitleName; };
            content.WorkbenchWindow = new TabWindow { Page = page };
            m_Views.Add(content);
            m_Tabs.TabPages.Add(page);
            content.WorkbenchWindow.SelectWindow();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            foreach (IViewContent view in m_Views)
                view.Dispose();
            m_Views.Clear();
            base.OnFormClosed(e);
        }
    }
}
