// Stand-in for the host's utility library (TORTAVIA.NetView.Utility and Utility.Base): edit
// snapshots of objects and collections, per-device property bags, and tree and image helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TORTAVIA.NetView.Utility
{
    /// <summary>BeginEdit snapshots the object's fields; CancelEdit puts them back, EndEdit keeps the changes.</summary>
    public class EditableObject
    {
        object[] m_Snapshot;

        public void BeginEdit() { m_Snapshot = Capture(); }

        public void EndEdit() { m_Snapshot = null; }

        public void CancelEdit()
        {
            if (m_Snapshot != null)
                Restore(m_Snapshot);
            m_Snapshot = null;
        }

        List<FieldInfo> Fields()
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = GetType(); t != typeof(EditableObject); t = t.BaseType)
                fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fields;
        }

        internal object[] Capture()
        {
            return Fields().ConvertAll(f => f.GetValue(this)).ToArray();
        }

        internal void Restore(object[] values)
        {
            List<FieldInfo> fields = Fields();
            for (int i = 0; i < fields.Count; i++)
                fields[i].SetValue(this, values[i]);
        }
    }

    /// <summary>A list whose CancelEdit restores both the list and the state of the items it held at BeginEdit.</summary>
    public class EditableCollection<T> : IEnumerable<T>
    {
        readonly List<T> m_Items = new List<T>();
        List<T> m_SavedItems;
        List<object[]> m_SavedStates;

        public int Count { get { return m_Items.Count; } }
        public void Add(T item) { m_Items.Add(item); }
        public bool Remove(T item) { return m_Items.Remove(item); }
        public bool Contains(T item) { return m_Items.Contains(item); }
        public void Clear() { m_Items.Clear(); }

        public void BeginEdit()
        {
            m_SavedItems = new List<T>(m_Items);
            m_SavedStates = m_SavedItems.ConvertAll(i => i is EditableObject ? ((EditableObject)(object)i).Capture() : null);
        }

        public void EndEdit()
        {
            m_SavedItems = null;
            m_SavedStates = null;
        }

        public void CancelEdit()
        {
            if (m_SavedItems == null)
                return;
            m_Items.Clear();
            m_Items.AddRange(m_SavedItems);
            for (int i = 0; i < m_SavedItems.Count; i++)
                if (m_SavedStates[i] != null)
                    ((EditableObject)(object)m_SavedItems[i]).Restore(m_SavedStates[i]);
            EndEdit();
        }

        public IEnumerator<T> GetEnumerator() { return m_Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return m_Items.GetEnumerator(); }
    }

    /// <summary>Data attached to an owner object, initialized on first use; Save writes it and raises Updated.</summary>
    public abstract class AbstratctPropertyBag
    {
        public object Owner { get; private set; }

        public event EventHandler<EventArgs> Updated;

        internal void Initialize(object owner)
        {
            Owner = owner;
            InternalInitialize();
        }

        protected abstract void InternalInitialize();
        protected abstract void InternalRefresh();
        protected abstract void InternalUpdate();

        public void Save()
        {
            InternalUpdate();
            if (Updated != null)
                Updated(this, EventArgs.Empty);
        }
    }

    /// <summary>One bag of each type per owner.</summary>
    public class PropertyBagCollection
    {
        readonly object m_Owner;
        readonly Dictionary<Type, AbstratctPropertyBag> m_Bags = new Dictionary<Type, AbstratctPropertyBag>();

        public PropertyBagCollection(object owner) { m_Owner = owner; }

        public T GetPropertyBag<T>() where T : AbstratctPropertyBag, new()
        {
            AbstratctPropertyBag bag;
            if (!m_Bags.TryGetValue(typeof(T), out bag))
            {
                bag = new T();
                bag.Initialize(m_Owner);
                m_Bags[typeof(T)] = bag;
            }
            return (T)bag;
        }
    }

    public static class TreeViewHelper
    {
        /// <summary>The first node, depth first, whose Tag is the given object; null when none.</summary>
        public static TreeNode GetNodeByTag(TreeView tv, object tag)
        {
            return Find(tv.Nodes, tag);
        }

        static TreeNode Find(TreeNodeCollection nodes, object tag)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Tag == tag && tag != null)
                    return node;
                TreeNode found = Find(node.Nodes, tag);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}

namespace TORTAVIA.NetView.Utility.Base
{
    public class EntityEventArgs<T> : EventArgs
    {
        public EntityEventArgs(T entity) { Entity = entity; }
        public T Entity { get; private set; }
    }

    /// <summary>Blank 16x16 placeholder images, one index per type.</summary>
    public static class ImageListHelper
    {
        static readonly List<Type> s_Types = new List<Type>();

        public static ImageList ImageList16X16 { get; } = new ImageList { ImageSize = new Size(16, 16) };

        public static int GetImageIndex16X16(Type type)
        {
            int index = s_Types.IndexOf(type);
            if (index < 0)
            {
                s_Types.Add(type);
                ImageList16X16.Images.Add(new Bitmap(16, 16));
                index = s_Types.Count - 1;
            }
            return index;
        }
    }
}
