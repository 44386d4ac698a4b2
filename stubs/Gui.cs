// Stand-in for the host workbench's GUI layer (ICSharpCode.SharpDevelop.Gui): view contents and
// the workbench that shows them; the workbench itself is the host form in Host.cs.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ICSharpCode.SharpDevelop.Gui
{
    public interface IWorkbenchWindow
    {
        void SelectWindow();
    }

    public interface IViewContent : IDisposable
    {
        Control Control { get; }
        string TitleName { get; set; }
        IWorkbenchWindow WorkbenchWindow { get; set; }
        event EventHandler TitleNameChanged;
    }

    public abstract class AbstractViewContent : IViewContent
    {
        string m_TitleName;

        public event EventHandler TitleNameChanged;

        public string TitleName
        {
            get { return m_TitleName; }
            set
            {
                m_TitleName = value;
                if (TitleNameChanged != null)
                    TitleNameChanged(this, EventArgs.Empty);
            }
        }

        public abstract Control Control { get; }

        public IWorkbenchWindow WorkbenchWindow { get; set; }

        /// <summary>
        /// Dispose does nothing here and cannot be overridden, unlike SharpDevelop's virtual
        /// Dispose, so a view's own clean-up does not run through it.
        /// </summary>
        public void Dispose() { }
    }

    public interface IWorkbench
    {
        ICollection<IViewContent> ViewContentCollection { get; }
        void ShowView(IViewContent content);
    }

    public static class WorkbenchSingleton
    {
        public static IWorkbench Workbench { get; set; }
    }
}
