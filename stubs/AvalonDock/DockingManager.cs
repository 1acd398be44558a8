// Stand-in for AvalonDock 1.x (AvalonDock): the docking manager shows its documents one at a time,
// as tabs, and tells which one is active.
using System;
using System.Windows.Controls;

namespace AvalonDock
{
    public class DockingManager : TabControl
    {
        public ManagedContent ActiveDocument
        {
            get { return SelectedItem as ManagedContent; }
        }

        public event EventHandler ActiveDocumentChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (ActiveDocumentChanged != null)
                ActiveDocumentChanged(this, EventArgs.Empty);
        }
    }

    public class ManagedContent : TabItem
    {
        public string Title
        {
            get { return Header as string; }
            set { Header = value; }
        }

        public DockingManager Manager { get; private set; }

        public void Show(DockingManager manager)
        {
            if (Manager != null)
                return;
            Manager = manager;
            manager.Items.Add(this);
        }

        public void Activate()
        {
            if (Manager != null)
                Manager.SelectedItem = this;
        }

        public virtual bool Close()
        {
            if (Manager != null)
                Manager.Items.Remove(this);
            Manager = null;
            return true;
        }
    }

    public class DocumentContent : ManagedContent
    {
    }
}
