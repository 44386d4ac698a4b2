/*
 * Shows the office hierarchy with the encoders, cameras, DI inputs and broadcast receivers, hosts
 * and annunciators under each office, and reports which entity the user picks. Init builds the
 * whole tree once with FillDeviceTree, which recurses through offices and then fills each office's
 * devices. Instance_ItemCreated later hangs single new devices under their already-present parent
 * nodes. Every node's Tag holds its entity, and lookups by Tag through TreeViewHelper join those
 * paths. Selection flows from AfterSelect into SelectedTreeNode, which raises
 * AlarmDeviceSelectChanged and keeps the tree's highlighted node in step.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ICSharpCode.Core;
using TORTAVIA.NetView.AddIn;
using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;
using TORTAVIA.NetView.Utility;
using TORTAVIA.NetView.Utility.Base;

namespace ServerAlarmLinkageAddin
{
    /// <summary>
    /// 设备树视图
    /// </summary>
    internal class AlarmDeviceTreeView : AbstractTreeViewControl
    {
        /// <summary>
        /// 选择的报警设备
        /// </summary>
        internal Device AlarmDevice;

        /// <summary>
        /// 当前选中的TreeView节点改变事件
        /// </summary>
        public EventHandler<EntityEventArgs<SubItem>> AlarmDeviceSelectChanged;

        /// <summary>
        /// 当前选择的树节点
        /// </summary>
        SubItem m_SelectedTreeNode;

        /// <summary>
        /// Hooks the tree's selection event and selects the first top-level node, but only when
        /// nodes already exist at construction time.
        /// </summary>
        public AlarmDeviceTreeView()
        {
            treeView.AfterSelect += new TreeViewEventHandler(treeView_AfterSelect);

            if (treeView.Nodes.Count > 0)
            { treeView.SelectedNode = treeView.Nodes[0]; }
        }

        /// <summary>
        /// 选中的树节点
        /// </summary>
        public SubItem SelectedTreeNode
        {
            get
            {
                return m_SelectedTreeNode;
            }
            set
            {
                // Assigning the current value does nothing, so the event is not raised twice. If
                // setting treeView.SelectedNode below raises AfterSelect again, the re-entry
                // carries the same entity and ends here.
                if (value != m_SelectedTreeNode)
                {
                    m_SelectedTreeNode = value;

                    if (AlarmDeviceSelectChanged != null)
                    {
                        // The sender passed is the new entity itself, not this control, and it may
                        // be null when the chosen node's Tag is not a SubItem.
                        AlarmDeviceSelectChanged(value, new EntityEventArgs<SubItem>(value));
                    }

                    // Finds the node whose Tag is the entity, so a selection set from code is also
                    // highlighted in the tree.
                    treeView.SelectedNode = TreeViewHelper.GetNodeByTag(treeView, m_SelectedTreeNode);
                }
            }
        }

        void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // A node whose Tag is not a SubItem yields null, which clears the selection.
            SelectedTreeNode = e.Node.Tag as SubItem;

            base.UpdateToolbar();
        }


        /// <summary>
        /// Places one newly created entity under the node of its parent. Each branch returns after
        /// handling its type, so a matched type never reaches a later check. Any exception is
        /// logged and shown to the user rather than thrown on.
        /// </summary>
        protected override void Instance_ItemCreated(object sender, ItemEventArgs e)
        {
            try
            {
                EncoderDevice encoder = e.Item as EncoderDevice;
                if (encoder != null)
                {
                    TreeNode parent = TreeViewHelper.GetNodeByTag(treeView, encoder.ParentOffice);
                    // Unlike the branches below, a missing office node ends the handler at once.
                    if (parent == null)
                        return;//父局域网不存在
                    TreeNode child = parent.Nodes.Add(e.Item.Name);
                    child.Tag = e.Item;
                    child.ImageIndex = ImageListHelper.GetImageIndex16X16(e.Item.GetType());
                    parent.Expand();
                    return;
                }

                EncoderChildrenDevice encoderChildrenDevice = e.Item as EncoderChildrenDevice;
                // DO devices are left out of the tree, and when the owning encoder has no node the
                // item falls through to the broadcast checks.
                if (encoderChildrenDevice != null && !(encoderChildrenDevice is DODevice))
                {
                    TreeNode parent = TreeViewHelper.GetNodeByTag(treeView, encoderChildrenDevice.EncoderDevice);
                    if (parent != null)
                    {
                        TreeNode child = parent.Nodes.Add(e.Item.Name);
                        child.Tag = e.Item;
                        child.ImageIndex = ImageListHelper.GetImageIndex16X16(e.Item.GetType());
                        child.Expand();
                        return;
                    }
                }

                // Broadcast devices form a chain of receiver under office, host under receiver and
                // annunciator under host. A parent that is absent from the tree makes
                // AddItemToTreeView add nothing.
                if (e.Item is AnnunciatorReceiver)
                {
                    AnnunciatorReceiver receiver = e.Item as AnnunciatorReceiver;
                    TreeNode officeNode = TreeViewHelper.GetNodeByTag(treeView, receiver.ParentOffice);
                    AddItemToTreeView(treeView,receiver, officeNode);
                    return;
                }

                if (e.Item is AnnunciatorHost)
                {
                    AnnunciatorHost host = e.Item as AnnunciatorHost;
                    TreeNode receiverNode = TreeViewHelper.GetNodeByTag(treeView, host.ParentReceiver);
                    AddItemToTreeView(treeView, host, receiverNode);
                    return;
                }

                if (e.Item is Annunciator)
                {
                    Annunciator an = e.Item as Annunciator;
                    TreeNode hostNode = TreeViewHelper.GetNodeByTag(treeView, an.ParentHost);
                    AddItemToTreeView(treeView, an, hostNode);
                    return;
                }
            }
            catch (Exception ee)
            {
                LoggingService.Error(ee);
                MessageService.ShowError(ee.Message);
            }

        }



        /// <summary>
        /// Used only by the broadcast branches of Instance_ItemCreated. A null parent node is
        /// ignored silently, and tv is not read.
        /// </summary>
        private void AddItemToTreeView(TreeView tv, Device d, TreeNode ParentTreeNode)
        {
            if (ParentTreeNode != null)
            {
                TreeNode child = ParentTreeNode.Nodes.Add(d.Name);
                child.Tag = d;
                child.ImageIndex = ImageListHelper.GetImageIndex16X16(d.GetType());
                child.Expand();
            }
        }

        /// <summary>
        /// Add-in tree path given for this control's toolbar definitions.
        /// </summary>
        protected override string ToolBarsPath
        {
            get
            {
                return "/Galnolio/Workbench/ServerAlarmLinkageAddin/AlarmDeviceTree/ToolBars";
            }
        }

        protected override void Init()
        {
            // The base initialisation runs first, and the tree is filled only afterwards.
            base.Init();

            this.FillDeviceTree(this.treeView);
        }

        #region FillDeviceTree
        
        private void FillDeviceTree(TreeView tv)
        {
            // The tree is not redrawn until the fill ends, and EndUpdate in finally restores
            // redrawing even if the fill throws.
            tv.BeginUpdate();
            try
            {

                // The image list is set before any node is added, so the image indexes below refer
                // to it.
                tv.ImageList = ImageListHelper.ImageList16X16;
                TreeNode root = tv.Nodes.Add(ModuleManager.Instance.RootOffice.Name);
                root.Tag = ModuleManager.Instance.RootOffice;
                root.ImageIndex = ImageListHelper.GetImageIndex16X16(typeof(Office));
                root.SelectedImageIndex = root.ImageIndex;

                // Child offices are added before the root's own devices, so under each office the
                // sub-office nodes come first.
                this.FillOfficeNode(root, ModuleManager.Instance.RootOffice);

                FillDeviceNode(root);

                root.Expand();
            }
            finally
            {
                tv.EndUpdate();
            }
        }

        private void FillOfficeNode(TreeNode tn, Office office)
        {
            ICollection<Office> subOffices = office.Items.GetItems<Office>();
            foreach (Office subOffice in subOffices)
            {
                // Sub-offices with no camera, DI or annunciate devices are left out along with
                // their whole subtree. If an office that is left out has qualifying sub-offices of
                // its own, those are not shown either.
                if (subOffice.GetItems<CameraDevice>().Count > 0 || subOffice.GetItems<DIDevice>().Count > 0 || subOffice.GetItems<AnnunciateDevice>().Count > 0)
                {
                    TreeNode node = tn.Nodes.Add(subOffice.Name);
                    node.Tag = subOffice;
                    node.ImageIndex = ImageListHelper.GetImageIndex16X16(typeof(Office));
                    node.SelectedImageIndex = node.ImageIndex;

                    // Depth-first: the sub-office's own sub-offices are filled before its devices.
                    FillOfficeNode(node, subOffice);

                    FillDeviceNode(node);
                }
            }
        }

        private void FillDeviceNode(TreeNode officeNode)
        {
            // The node's Tag must be an Office, which holds for every node that FillDeviceTree and
            // FillOfficeNode pass here.
            Office office = officeNode.Tag as Office;
            ICollection<EncoderDevice> encoders = office.Items.GetItems<EncoderDevice>();
            foreach (EncoderDevice encoder in encoders)
            {
                ICollection<CameraDevice> cameras = encoder.GetSubDevices<CameraDevice>();
                ICollection<DIDevice> dis = encoder.GetSubDevices<DIDevice>();
                // An encoder with neither cameras nor DI inputs gets no node. Under an encoder
                // node all cameras come before all DI inputs.
                if (cameras.Count > 0 || dis.Count > 0)
                {
                    TreeNode encoderNode = officeNode.Nodes.Add(encoder.Name);
                    encoderNode.Tag = encoder;
                    encoderNode.ImageIndex = ImageListHelper.GetImageIndex16X16(typeof(EncoderDevice));
                    encoderNode.SelectedImageIndex = encoderNode.ImageIndex;
                    foreach (CameraDevice camera in cameras)
                    {
                        TreeNode cameraNode = encoderNode.Nodes.Add(camera.Name);
                        cameraNode.ImageIndex = ImageListHelper.GetImageIndex16X16(typeof(CameraDevice));
                        cameraNode.SelectedImageIndex = cameraNode.ImageIndex;

                        cameraNode.Tag = camera;
                    }
                    foreach (DIDevice di in dis)
                    {
                        TreeNode diNode = encoderNode.Nodes.Add(di.Name);
                        diNode.ImageIndex = ImageListHelper.GetImageIndex16X16(typeof(DIDevice));
                        diNode.SelectedImageIndex = diNode.ImageIndex;

                        diNode.Tag = di;
                    }
                }
            }

            //广播（监听设备）
            ICollection<AnnunciatorReceiver> receivers = office.Items.GetItems<AnnunciatorReceiver>();
            // Receivers are added whether or not they have hosts, and each host is added whether
            // or not it has annunciators, unlike the encoder filter above.
            foreach (AnnunciatorReceiver receiver in receivers)
            {
                TreeNode receiverNode = officeNode.Nodes.Add(receiver.Name);
                receiverNode.Tag = receiver;
                receiverNode.ImageIndex = ImageListHelper.GetImageIndex16X16(receiver.GetType());
                receiverNode.SelectedImageIndex = ImageListHelper.GetImageIndex16X16(receiver.GetType());

                foreach (AnnunciatorHost host in receiver.ChildAnnunciatorHost)
                {
                    TreeNode hostNode = receiverNode.Nodes.Add(host.Name);
                    hostNode.Tag = host;
                    hostNode.ImageIndex = ImageListHelper.GetImageIndex16X16(host.GetType());
                    hostNode.SelectedImageIndex = ImageListHelper.GetImageIndex16X16(host.GetType());

                    foreach (Annunciator an in host.ChildAnnunciator)
                    {
                        TreeNode anNode = hostNode.Nodes.Add(an.Name);
                        anNode.Tag = an;
                        anNode.ImageIndex = ImageListHelper.GetImageIndex16X16(an.GetType());
                        anNode.SelectedImageIndex = ImageListHelper.GetImageIndex16X16(an.GetType());
                    }
                }
            }
        }
        #endregion
    }
}
