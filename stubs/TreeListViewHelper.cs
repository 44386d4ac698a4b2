// Stand-in for the host's tree-list helper (TORTAVIA.NetView.Controls.TreeListViewHelper): fills a
// tree list with the network's offices, encoders, cameras and outputs, and finds its rows.
using System.Collections.Generic;
using System.Windows.Forms;
using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;

namespace TORTAVIA.NetView.Controls
{
    public static class TreeListViewHelper
    {
        /// <summary>Offices, each with its sub-offices and encoders; each encoder with its cameras and outputs.</summary>
        public static void FillDeviceTree(TreeListView tlv)
        {
            tlv.Items.Add(OfficeItem(ModuleManager.Instance.RootOffice));
        }

        static TreeListViewItem OfficeItem(Office office)
        {
            TreeListViewItem item = new TreeListViewItem(office.Name) { Tag = office };
            foreach (Office sub in office.GetItems<Office>())
                item.Items.Add(OfficeItem(sub));
            foreach (EncoderDevice encoder in office.GetItems<EncoderDevice>())
            {
                TreeListViewItem encoderItem = new TreeListViewItem(encoder.Name) { Tag = encoder };
                foreach (EncoderChildrenDevice device in encoder.GetSubDevices<EncoderChildrenDevice>())
                    if (device is CameraDevice || device is DODevice)
                        encoderItem.Items.Add(new TreeListViewItem(device.Name) { Tag = device });
                item.Items.Add(encoderItem);
            }
            return item;
        }

        public static TreeListViewItem GetNodeByTag(TreeListView tlv, object tag)
        {
            return GetAllListViewItems(tlv).Find(i => i.Tag == tag);
        }

        /// <summary>Every row of the tree, depth first.</summary>
        public static List<TreeListViewItem> GetAllListViewItems(TreeListView tlv)
        {
            List<TreeListViewItem> list = new List<TreeListViewItem>();
            Collect(tlv.Items, list);
            return list;
        }

        static void Collect(TreeListViewItemCollection items, List<TreeListViewItem> list)
        {
            foreach (TreeListViewItem item in items)
            {
                list.Add(item);
                Collect(item.Items, list);
            }
        }
    }
}
