using System;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Describes one event source of an event stream.
    /// </summary>
    public class InfoEvent : InfoBase
    {
        public InfoEvent() : base()
        {
            name = "InfoEvent";
        }

        public InfoEvent Copy()
        {
            InfoEvent newInfo = new InfoEvent();
            newInfo.Copy(this);
            return newInfo;
        }

        public void Copy(InfoEvent info)
        {
            base.Copy(info);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);

            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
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
