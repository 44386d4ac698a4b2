// Stand-in for the host's add-in base library (TORTAVIA.NetView.AddIn): the device tree control
// with its toolbars and selection history, the history commands, and the logout marker.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ICSharpCode.Core;
using TORTAVIA.NetView.Module;

namespace TORTAVIA.NetView.AddIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class LogoutClosedAttribute : Attribute { }

    /// <summary>
    /// A tree with toolbars from ToolBarsPath, made in Init when the control loads; it follows the
    /// module manager's item-created event and keeps the selection history for Back, Front and Up.
    /// </summary>
    public abstract class AbstractTreeViewControl : UserControl
    {
        protected TreeView treeView = new TreeView();
        ToolStrip[] m_ToolBars;
        readonly Stack<TreeNode> m_Back = new Stack<TreeNode>();
        readonly Stack<TreeNode> m_Front = new Stack<TreeNode>();
        TreeNode m_Current;
        bool m_Navigating;

        protected AbstractTreeViewControl()
        {
            treeView.Dock = DockStyle.Fill;
            treeView.HideSelection = false;
            Controls.Add(treeView);
            treeView.AfterSelect += delegate(object sender, TreeViewEventArgs e)
            {
                if (!m_Navigating && m_Current != null && m_Current != e.Node)
                {
                    m_Back.Push(m_Current);
                    m_Front.Clear();
                }
                m_Current = e.Node;
            };
            ModuleManager.Instance.ItemCreated += Instance_ItemCreated;
            Disposed += delegate { ModuleManager.Instance.ItemCreated -= Instance_ItemCreated; };
        }

        protected abstract string ToolBarsPath { get; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Init();
        }

        protected virtual void Init()
        {
            m_ToolBars = ToolbarService.CreateToolbars(this, ToolBarsPath);
            if (m_ToolBars != null)
                Controls.AddRange(m_ToolBars);
        }

        protected void UpdateToolbar()
        {
            if (m_ToolBars != null)
                Array.ForEach(m_ToolBars, ToolbarService.UpdateToolbar);
        }

        protected virtual void Instance_ItemCreated(object sender, ItemEventArgs e) { }

        void Navigate(Stack<TreeNode> from, Stack<TreeNode> to)
        {
            if (from.Count == 0)
                return;
            if (m_Current != null)
                to.Push(m_Current);
            m_Navigating = true;
            try { treeView.SelectedNode = from.Pop(); }
            finally { m_Navigating = false; }
        }

        internal void GoBack() { Navigate(m_Back, m_Front); }

        internal void GoFront() { Navigate(m_Front, m_Back); }

        internal void GoUp()
        {
            if (treeView.SelectedNode != null && treeView.SelectedNode.Parent != null)
                treeView.SelectedNode = treeView.SelectedNode.Parent;
        }
    }

    public class BackCommand : AbstractMenuCommand
    {
        public override void Run() { ((AbstractTreeViewControl)Owner).GoBack(); }
    }

    public class FrontCommand : AbstractMenuCommand
    {
        public override void Run() { ((AbstractTreeViewControl)Owner).GoFront(); }
    }

    public class UpCommand : AbstractMenuCommand
    {
        public override void Run() { ((AbstractTreeViewControl)Owner).GoUp(); }
    }
}
