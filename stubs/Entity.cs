// Stand-in for the host's entity model (TORTAVIA.NetView.Module and its Entity and Collection
// namespaces): offices, devices and fault types, read by the module manager from Network.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using TORTAVIA.NetView.Module.Collection;
using TORTAVIA.NetView.Module.Entity;
using TORTAVIA.NetView.Utility;

namespace TORTAVIA.NetView.Module
{
    public interface IIDName
    {
        string ID { get; }
        string Name { get; }
    }

    public class FaultType : IIDName
    {
        public FaultType(string id, string name) { ID = id; Name = name; }
        public string ID { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>The fault types each device type can raise, one collection per type.</summary>
    public static class Alarm
    {
        static readonly Dictionary<string, IDNameCollection<FaultType>> faultTypes = new Dictionary<string, IDNameCollection<FaultType>>();

        public static IDNameCollection<FaultType> GetFaultTypes(Type deviceType)
        {
            return GetFaultTypes(deviceType.Name);
        }

        internal static IDNameCollection<FaultType> GetFaultTypes(string deviceTypeName)
        {
            IDNameCollection<FaultType> types;
            if (!faultTypes.TryGetValue(deviceTypeName, out types))
                faultTypes[deviceTypeName] = types = new IDNameCollection<FaultType>();
            return types;
        }
    }

    public class ItemEventArgs : EventArgs
    {
        public ItemEventArgs(BaseItem item) { Item = item; }
        public BaseItem Item { get; private set; }
    }

    public class PropertyService
    {
        public string ConfigDirectory { get; set; }
    }

    public class User
    {
        public PropertyService PropertyService { get; } = new PropertyService();
    }

    public class ModuleContext
    {
        public User User { get; } = new User();
    }

    /// <summary>Holds the network: the root office, every item by ID, and the item-created event.</summary>
    public class ModuleManager
    {
        public static ModuleManager Instance { get; } = new ModuleManager();

        readonly Dictionary<string, BaseItem> items = new Dictionary<string, BaseItem>();

        public Office RootOffice { get; private set; }
        public ModuleContext Context { get; } = new ModuleContext();
        public event EventHandler<ItemEventArgs> ItemCreated;

        /// <summary>The item with this ID, or null.</summary>
        public BaseItem GetItem(string id)
        {
            BaseItem item;
            return id != null && items.TryGetValue(id, out item) ? item : null;
        }

        /// <summary>Adds an item the host creates at run time under its parents, and tells listeners.</summary>
        public void AddItem(BaseItem item)
        {
            Register(item);
            if (ItemCreated != null)
                ItemCreated(this, new ItemEventArgs(item));
        }

        void Register(BaseItem item)
        {
            items.Add(item.ID, item);
            SubItem sub = item as SubItem;
            if (sub != null && sub.ParentOffice != null)
                sub.ParentOffice.Items.Add(item);
            EncoderChildrenDevice child = item as EncoderChildrenDevice;
            if (child != null && child.EncoderDevice != null)
                child.EncoderDevice.Children.Add(child);
            AnnunciatorHost host = item as AnnunciatorHost;
            if (host != null && host.ParentReceiver != null)
                host.ParentReceiver.ChildAnnunciatorHost.Add(host);
            Annunciator horn = item as Annunciator;
            if (horn != null && horn.ParentHost != null)
                horn.ParentHost.ChildAnnunciator.Add(horn);
        }

        /// <summary>Reads the network file: fault types per device type, then the office tree.</summary>
        public void Load(string file)
        {
            if (RootOffice != null)
                return;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("FaultTypes/FaultType"))
                Alarm.GetFaultTypes(((XmlElement)e.ParentNode).GetAttribute("device")).Add(new FaultType(e.GetAttribute("id"), e.GetAttribute("name")));
            RootOffice = (Office)Read((XmlElement)doc.DocumentElement.SelectSingleNode("Office"), null, null);
        }

        BaseItem Read(XmlElement e, Office office, BaseItem parent)
        {
            BaseItem item;
            switch (e.Name)
            {
                case "Office": item = new Office(); break;
                case "Encoder": item = new EncoderDevice(); break;
                case "Camera": item = new CameraDevice(); break;
                case "DI": item = new DIDevice(); break;
                case "DO": item = new DODevice(); break;
                case "Receiver": item = new AnnunciatorReceiver(); break;
                case "Host": item = new AnnunciatorHost { ParentReceiver = (AnnunciatorReceiver)parent }; break;
                case "Horn": item = new Annunciator { ParentHost = (AnnunciatorHost)parent }; break;
                case "Preset":
                    ((CameraDevice)parent).PreSetPositions.Add(new PreSetPosition(e.GetAttribute("id"), e.GetAttribute("name")));
                    return null;
                default: throw new FormatException("Unknown element " + e.Name);
            }
            item.ID = e.GetAttribute("id");
            item.Name = e.GetAttribute("name");
            ((SubItem)item).ParentOffice = office;
            if (item is EncoderChildrenDevice)
                ((EncoderChildrenDevice)item).EncoderDevice = (EncoderDevice)parent;
            Register(item);
            foreach (XmlElement child in e.SelectNodes("*"))
                Read(child, item as Office ?? office, item);
            return item;
        }
    }
}

namespace TORTAVIA.NetView.Module.Collection
{
    /// <summary>Items kept in order and found by ID; an unknown ID gives null.</summary>
    public class IDNameCollection<T> : IEnumerable<T> where T : IIDName
    {
        readonly List<T> list = new List<T>();

        public T this[string id]
        {
            get { return list.Find(x => x.ID == id); }
        }

        public int Count { get { return list.Count; } }

        public void Add(T item) { list.Add(item); }

        public ICollection<TItem> GetItems<TItem>()
        {
            List<TItem> result = new List<TItem>();
            foreach (T item in list)
                if (item is TItem)
                    result.Add((TItem)(object)item);
            return result;
        }

        public IEnumerator<T> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }
}

namespace TORTAVIA.NetView.Module.Entity
{
    public abstract class BaseItem : IIDName
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class SubItem : BaseItem
    {
        public Office ParentOffice { get; set; }
    }

    /// <summary>A site; Items holds its sub-sites and every device placed in it.</summary>
    public class Office : SubItem
    {
        public IDNameCollection<BaseItem> Items { get; } = new IDNameCollection<BaseItem>();

        public ICollection<T> GetItems<T>() { return Items.GetItems<T>(); }
    }

    public class Device : SubItem
    {
        public PropertyBagCollection PropertyBags { get; }

        public Device() { PropertyBags = new PropertyBagCollection(this); }
    }

    public class EncoderDevice : Device
    {
        internal readonly List<EncoderChildrenDevice> Children = new List<EncoderChildrenDevice>();

        public ICollection<T> GetSubDevices<T>() where T : EncoderChildrenDevice
        {
            return Children.FindAll(c => c is T).ConvertAll(c => (T)c);
        }
    }

    public class EncoderChildrenDevice : Device
    {
        public EncoderDevice EncoderDevice { get; set; }
    }

    public class PreSetPosition
    {
        public PreSetPosition(string id, string name) { ID = id; Name = name; }
        public string ID { get; private set; }
        public string Name { get; private set; }
    }

    public class CameraDevice : EncoderChildrenDevice
    {
        public List<PreSetPosition> PreSetPositions { get; } = new List<PreSetPosition>();
    }

    public class DIDevice : EncoderChildrenDevice { }

    public class DODevice : EncoderChildrenDevice { }

    public enum DIDOState { OFF = 0, ON = 1 }

    public class AnnunciateDevice : Device { }

    public class AnnunciatorReceiver : AnnunciateDevice
    {
        public List<AnnunciatorHost> ChildAnnunciatorHost { get; } = new List<AnnunciatorHost>();
    }

    public class AnnunciatorHost : AnnunciateDevice
    {
        public AnnunciatorReceiver ParentReceiver { get; set; }
        public List<Annunciator> ChildAnnunciator { get; } = new List<Annunciator>();
    }

    public class Annunciator : AnnunciateDevice
    {
        public AnnunciatorHost ParentHost { get; set; }
    }
}
