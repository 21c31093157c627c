/*
 * Describes an analog stream: the shared stream identity from InfoStreamBase, an analog sub-type
 * and a keyed collection of InfoChannel entities. The constructor hooks the collection's EvtState
 * to the base EvtEntities event, so listeners of the stream hear of entity changes tagged with
 * this stream's type and Guid. Copy deep-clones every channel. Write and Read round-trip the
 * header fields and an Items block whose Count attribute tells Read how many channel elements
 * follow.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.DataStream;

namespace Branelor.DataStream
{
    public class InfoStreamAnalog : InfoStreamBase
    {
        public enAnalogSubType DataSubType { get; set; }

        /// <summary>
        /// The setter is private and only the constructor assigns it, so the EvtState subscription
        /// made there stays attached to the live collection.
        /// </summary>
        public StreamItems<InfoChannel> Entities { get; private set; }

        public InfoStreamAnalog() : base()
        {
            name = "InfoStreamAnalog";
            writeVersion = 1;

            Entities = new StreamItems<InfoChannel>();
            // Forwarding subscription; without it, changes to the channel collection would raise
            // no EvtEntities.
            Entities.EvtState += OnEntitiesEvtState;
        }

        private void OnEntitiesEvtState()
        {
            SendEvtEntities();
        }

        public void Copy(InfoStreamAnalog info)
        {
            // Base fields first, then the sub-type, then the entities rebuilt from clones of the
            // source's channels.
            base.Copy(info);
            DataSubType = info.DataSubType;

            // Existing entities are dropped first, so the target ends up with the source's
            // channels and not a merge of both.
            Entities.Clear();
            Dictionary<int, InfoChannel> infoEntities = info.Entities.GetItems();
            foreach(InfoChannel item in infoEntities.Values)
            {
                Entities.Add(item.Copy());
            }
        }
        public override InfoStreamBase Copy()
        {
            InfoStreamAnalog info = new InfoStreamAnalog();
            info.Copy(this);
            return info;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("Stream", Stream.ToString());
            writer.WriteElementString("StreamType", StreamType.ToString());
            writer.WriteElementString("SourceStream", SourceStream.ToString());
            writer.WriteElementString("DataSubType", DataSubType.ToString());
            // Label.ToString() needs a non-null Label; the base constructor starts it as an empty
            // string.
            writer.WriteElementString("Label", Label.ToString());

            writer.WriteStartElement("Items");
            Dictionary<int, InfoChannel> items = Entities.GetItems();
            // The count comes from the same dictionary that is written below, so it matches the
            // number of channel elements.
            writer.WriteAttributeString("Count", items.Count.ToString());

            foreach (InfoChannel item in items.Values)
            {
                item.Write(writer);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // Entities are cleared before the header is checked, so even a read that throws on a
            // wrong element name leaves the collection empty.
            Entities.Clear();
            reader.Read();
            // MoveToContent skips whitespace so that reader.Name is the element's tag.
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

            // Runs until the closing InfoStreamAnalog tag; each channel's Read leaves the reader
            // on that channel's end tag.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                // Empty elements are skipped. With no channels, XmlWriter closes Items as an empty
                // element, so the collection stays empty from the Clear above.
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    if ("Stream" == reader.Name)
                        Stream = new Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();

                    else if ("Items" == reader.Name)
                    {
                        // Each InfoChannel.Read consumes exactly one child element, so the
                        // attribute must match what was written; a missing Count makes int.Parse
                        // throw.
                        int iCount = int.Parse(reader.GetAttribute("Count"));

                        for (int i = 0; i < iCount; i++)
                        {
                            InfoChannel chan = new InfoChannel();
                            chan.Read(reader);

                            Entities.Add(chan);
                        }
                    }
                }
            }
        }
    }
}
