// Stand-in for the host's data proxy (TORTAVIA.NetView.Proxy) and, behind it, an in-process
// stand-in for the server's alarm-linkage records: it keeps them for the life of the process and
// answers the query (51437), set (51439) and delete (51441) requests.
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

namespace TORTAVIA.NetView.Proxy
{
    /// <summary>Builds a request: a Request element with the protocol code and its nodes.</summary>
    public class ProtocolBuilder
    {
        readonly XmlDocument m_Document = new XmlDocument();

        public ProtocolBuilder(int code) : this(code.ToString()) { }

        public ProtocolBuilder(string code)
        {
            XmlElement root = m_Document.CreateElement("Request");
            root.SetAttribute("code", code);
            m_Document.AppendChild(root);
        }

        public ProtocolNode CreateNode(string name)
        {
            return new ProtocolNode(m_Document.DocumentElement).CreateNode(name);
        }

        public string GetXML() { return m_Document.OuterXml; }
    }

    public class ProtocolNode
    {
        readonly XmlElement m_Element;

        internal ProtocolNode(XmlElement element) { m_Element = element; }

        public ProtocolNode CreateNode(string name)
        {
            return new ProtocolNode((XmlElement)m_Element.AppendChild(m_Element.OwnerDocument.CreateElement(name)));
        }

        public void AddAttribute(string name, object value)
        {
            m_Element.SetAttribute(name, Convert.ToString(value));
        }

        /// <summary>Appends an XML fragment as the node's content.</summary>
        public void InsertString(string xml)
        {
            m_Element.InnerXml += xml;
        }
    }

    public class DataProxy
    {
        readonly LinkageServer m_Server = new LinkageServer();

        public DataSet ProcessToDataSet(string xml)
        {
            return m_Server.Process(xml);
        }
    }

    public static class DataService
    {
        public static DataProxy Proxy { get; } = new DataProxy();
    }

    /// <summary>
    /// The records, one per (alarm_device_id, alarm_type, trigger, linkage_type, linkage_device_id),
    /// each a set of named fields.
    /// </summary>
    class LinkageServer
    {
        static readonly string[] Key = { "alarm_device_id", "alarm_type", "trigger", "linkage_type", "linkage_device_id" };
        readonly List<Dictionary<string, string>> m_Records = new List<Dictionary<string, string>>();

        public DataSet Process(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            DataSet result = new DataSet();
            switch (doc.DocumentElement.GetAttribute("code"))
            {
                case "51437":
                    XmlElement query = (XmlElement)doc.DocumentElement.SelectSingleNode("IE_COMMON_ALARM_LINKAGE_QUERY");
                    result.Tables.Add(Query(query.GetAttribute("alarm_device_id")));
                    break;
                case "51439":
                    foreach (XmlElement e in doc.DocumentElement.SelectNodes("IE_COMMON_ALARM_LINKAGE_SET/ALARM_LINKAGE_RECORD"))
                    {
                        Dictionary<string, string> record = Read(e);
                        m_Records.RemoveAll(r => SameKey(r, record));
                        m_Records.Add(record);
                    }
                    break;
                case "51441":
                    foreach (XmlElement e in doc.DocumentElement.SelectNodes("COMMON_ALARM_LINKAGE_DEL/ALARM_LINKAGE_RECORD"))
                    {
                        Dictionary<string, string> record = Read(e);
                        m_Records.RemoveAll(r => SameKey(r, record));
                    }
                    break;
                default:
                    throw new NotSupportedException("Unknown request " + doc.DocumentElement.GetAttribute("code"));
            }
            return result;
        }

        DataTable Query(string alarmDeviceId)
        {
            DataTable table = new DataTable("IE_COMMON_ALARM_LINKAGE_QUERY_RES");
            foreach (string field in Key)
                table.Columns.Add(field);
            foreach (Dictionary<string, string> record in m_Records)
            {
                if (record["alarm_device_id"] != alarmDeviceId)
                    continue;
                DataRow row = table.NewRow();
                foreach (KeyValuePair<string, string> field in record)
                {
                    if (!table.Columns.Contains(field.Key))
                        table.Columns.Add(field.Key);
                    row[field.Key] = field.Value;
                }
                table.Rows.Add(row);
            }
            return table;
        }

        static Dictionary<string, string> Read(XmlElement record)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (XmlElement field in record.SelectNodes("*"))
                fields[field.Name] = field.InnerText;
            foreach (string field in Key)
                if (!fields.ContainsKey(field))
                    throw new FormatException("Record without " + field);
            return fields;
        }

        static bool SameKey(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            return Array.TrueForAll(Key, k => a[k] == b[k]);
        }
    }
}
