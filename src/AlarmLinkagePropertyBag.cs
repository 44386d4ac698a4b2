/*
 * Holds all alarm linkages of one alarm device and syncs them with the server. InternalInitialize
 * takes the owning device, and InternalRefresh replaces the collection with the query result, each
 * row built by the register named in its linkage_type and marked Unchanged. Edits only change
 * ActiveState; InternalUpdate then sends Added and Modified records in one set request and Deleted
 * ones in one delete request, drops the deleted entries and resets the rest to Unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TORTAVIA.NetView.Module.Collection;
using TORTAVIA.NetView.Module.Entity;
using TORTAVIA.NetView.Proxy;
using TORTAVIA.NetView.Utility;

namespace ServerAlarmLinkageAddin
{
    /// <summary>
    /// 架构定义：AlarmLinkage绑定到AlarmDevice的PropertyBags中。
    /// </summary>
    public class AlarmLinkagePropertyBag : AbstratctPropertyBag
    {
        private EditableCollection<AlarmLinkage> m_AlarmLinkages = new EditableCollection<AlarmLinkage>();

        /// <summary>
        /// Owner set in InternalInitialize; its ID keys the query in InternalRefresh.
        /// </summary>
        private Device AlarmDevice;

        public EditableCollection<AlarmLinkage> AlarmLinkages
        {
            get { return m_AlarmLinkages; }
        }

        /// <summary>
        /// 添加新联动，如果之前已经删除则恢复
        /// </summary>
        public void AddAlarmLinkage(AlarmLinkage al)
        {
            //如果列表已经存在，继续原有设置
            if (m_AlarmLinkages.Contains(al))
            {
                // An entry marked Deleted is revived as Modified, so it is sent as an update
                // rather than added a second time; any other state is kept.
                if (al.ActiveState == ItemState.Deleted)
                {
                    al.ActiveState = ItemState.Modified;
                }
            }
            else
            {
                //如果列表中没有该联动，添加

                m_AlarmLinkages.Add(al);
                // Contains is checked first, so the same instance is never added twice.
                al.ActiveState = ItemState.Added;
            }
        }

        /// <summary>
        /// 删除一个联动
        /// </summary>
        public void DeleteAlarmLinkage(AlarmLinkage al)
        {
            // A linkage not in the collection is ignored.
            if (!m_AlarmLinkages.Contains(al))
            {
                return;
            }

            // A linkage added since the last save was never sent, so it is removed outright and
            // marked Detached instead of being queued for a server delete.
            if (al.ActiveState == ItemState.Added)
            {
                m_AlarmLinkages.Remove(al);
                al.ActiveState = ItemState.Detached;
            }
            else
            {
                al.ActiveState = ItemState.Deleted;
            }
        }
        
        /// <summary>
        /// Batches one record per Deleted linkage under a single delete node and sends nothing when
        /// there is none.
        /// </summary>
        private void DeleteLinkages()
        {
            int count = 0;

            ProtocolBuilder builder = new ProtocolBuilder("51441");
            ProtocolNode node = builder.CreateNode("COMMON_ALARM_LINKAGE_DEL");

            foreach (AlarmLinkage al in m_AlarmLinkages)
            {
                if (al != null && al.ActiveState == ItemState.Deleted)
                {
                    ProtocolNode child = node.CreateNode("ALARM_LINKAGE_RECORD");
                    child.InsertString(al.GetDeleteXml());
                    count++;
                }
            }

            if (count < 1)
            {
                return;
            }

            DataService.Proxy.ProcessToDataSet(builder.GetXML());
        }
        
        protected override void InternalInitialize()
        {
            // The owner must be set before InternalRefresh, which reads AlarmDevice.ID.
            this.AlarmDevice = base.Owner as Device; 

            InternalRefresh();
        }

        protected override void InternalRefresh()
        {
            ProtocolBuilder builder = new ProtocolBuilder(51437);

            //指定要取的属性
            ProtocolNode node = builder.CreateNode("IE_COMMON_ALARM_LINKAGE_QUERY");
            node.AddAttribute("alarm_device_id", this.AlarmDevice.ID);

            //调用ProcessToDataSet方法与后台交互数据
            DataSet ds = DataService.Proxy.ProcessToDataSet(builder.GetXML());
            // Cleared before parsing, so a null result or a missing result table leaves the
            // collection empty.
            m_AlarmLinkages.Clear();
            if (ds != null)
            {
                //处理返回结果
                DataTable table = ds.Tables["IE_COMMON_ALARM_LINKAGE_QUERY_RES"];
                if (table!=null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        string linkType = row["linkage_type"].ToString().Trim();
                        // Rows whose register lookup yields null, or whose register returns no
                        // linkage, are skipped.
                        IAlarmLinkageRegister Register = ServerAlarmLinkageService.Registers[linkType];
                        if (Register != null)
                        {
                            AlarmLinkage al = Register.CreateAlarmLinkageFromDataRow(row);
                            if (al != null)
                            {
                                //处理新添加的联动
                                m_AlarmLinkages.Add(al);

                                //初始化为Unchanged
                                al.ActiveState = ItemState.Unchanged;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one set request covering every Added and Modified linkage; skipped when the count
        /// stays 0.
        /// </summary>
        private void UpdateDirtyLinkages()
        {

            //0表示没有待添加的数据
            int count = 0;

            ProtocolBuilder builder = new ProtocolBuilder(51439);
            ProtocolNode node = builder.CreateNode("IE_COMMON_ALARM_LINKAGE_SET");

            foreach (AlarmLinkage al in m_AlarmLinkages)
            {
                if (al != null)
                {
                    if (al.ActiveState == ItemState.Added || al.ActiveState == ItemState.Modified)
                    {
                        ProtocolNode child = node.CreateNode("ALARM_LINKAGE_RECORD");
                        child.InsertString(al.GetUpdateXml());

                        count++;
                    }
                }
            }

            if (count < 1)
            {
                return;
            }
            DataService.Proxy.ProcessToDataSet(builder.GetXML());
        }
        
        /// <summary>
        /// 更新脏数据，将被删除的AlarmLinkage真正从属性包里拿掉
        /// </summary>
        protected override void InternalUpdate()
        {
            // Updates go out first, then deletes, then the local cleanup; if a request throws, the
            // method exits and every ActiveState stays as it was.
            UpdateDirtyLinkages();
            DeleteLinkages();

            // Deleted and null entries are collected first and removed in a second loop instead of
            // during the foreach over the collection.
            List<AlarmLinkage> list = new List<AlarmLinkage>(m_AlarmLinkages.Count);

            foreach (AlarmLinkage al in m_AlarmLinkages)
            {
                if (al == null || al.ActiveState == ItemState.Deleted)
                {
                    list.Add(al);
                }
                else
                {
                    al.ActiveState = ItemState.Unchanged;
                }
            }

            foreach (AlarmLinkage al in list)
            {
                m_AlarmLinkages.Remove(al);
            }
        }
    }

}
