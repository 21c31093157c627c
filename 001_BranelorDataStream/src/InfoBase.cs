using System;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Common part of the items a stream describes: identity, group and label.
    /// </summary>
    public abstract class InfoBase
    {
        public int ID { get; set; }
        public int GroupID { get; set; }
        public string Label { get; set; }

        protected string name = "";
        protected int writeVersion = 1;

        public InfoBase()
        {
            Label = "";
        }

        /// <summary>
        /// Copies only ID, GroupID and Label; subclasses copy their own fields after calling this.
        /// </summary>
        public void Copy(InfoBase info)
        {
            ID = info.ID;
            GroupID = info.GroupID;
            Label = info.Label;
        }

        /// <summary>
        /// Writes ID, GroupID and Label under the item's own element name; items with more fields
        /// override Write and Read.
        /// </summary>
        public virtual void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);

            writer.WriteEndElement();
        }

        public virtual void Read(XmlReader reader)
        {
            // Advances onto the start element; the reader must sit just before it.
            reader.Read();
            reader.IsStartElement();

            if (name == reader.Name)
            {
                string attr = reader.GetAttribute("Version");
                if (null != attr)
                {
                    int version = Int32.Parse(attr);
                }
            }
            else
            {
                throw new FieldAccessException("Cannot read " + name);
            }

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                // Empty elements are skipped and keep their current or default values.
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    if ("ID" == reader.Name)
                        ID = int.Parse(reader.ReadString());
                    else if ("GroupID" == reader.Name)
                        GroupID = int.Parse(reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                }
            }
        }
    }
}
