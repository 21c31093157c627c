/*
 * Describes a frame stream: the shared identity from InfoStreamBase, a frame sub-type and a keyed
 * collection of InfoFrame entities. The collection's EvtState is relayed as EvtEntities, so stream
 * listeners learn of frame changes along with this stream's type and Guid. Copy fills the target
 * with cloned frames. Write emits the header fields and an Items block with a Count attribute, and
 * Read consumes that many frame elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.DataStream;

namespace Branelor.DataStream
{
    public class InfoStreamFrame : InfoStreamBase
    {
        public enFrameSubType DataSubType { get; set; }

        /// <summary>
        /// Only the constructor sets this, keeping the single EvtState subscription bound to the
        /// collection actually in use.
        /// </summary>
        public StreamItems<InfoFrame> Entities { get; private set; }

        public InfoStreamFrame(): base()
        {
            name = "InfoStreamFrame";
            writeVersion = 1;

            Entities = new StreamItems<InfoFrame>();
            // Relays collection state changes to the base event; without it, EvtEntities would
            // never fire for this stream.
            Entities.EvtState += OnEntitiesEvtState;
        }

        private void OnEntitiesEvtState()
        {
            SendEvtEntities();
        }

        public void Copy(InfoStreamFrame info)
        {
            // Copies the shared identity first, then the sub-type and the frames.
            base.Copy(info);
            DataSubType = info.DataSubType;

            // Old frames are dropped so the result holds only the source's frames.
            Entities.Clear();
            Dictionary<int, InfoFrame> infoEntities = info.Entities.GetItems();
            foreach (InfoFrame item in infoEntities.Values)
            {
                // Each frame is cloned, so later edits to the source's frames do not show up here.
                Entities.Add(item.Copy());
            }
        }
        public override InfoStreamBase Copy()
        {
            InfoStreamFrame info = new InfoStreamFrame();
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
            // Relies on Label being non-null; it starts as an empty string in the base
            // constructor.
            writer.WriteElementString("Label", Label.ToString());

            writer.WriteStartElement("Items");
            Dictionary<int, InfoFrame> items = Entities.GetItems();
            // Lets Read know how many InfoFrame elements follow inside Items.
            writer.WriteAttributeString("Count", items.Count.ToString());

            foreach (InfoFrame item in items.Values)
            {
                item.Write(writer);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            // Empties the frames before the header check, so they are gone even if the element
            // name turns out wrong.
            Entities.Clear();
            reader.Read();
            // MoveToContent skips whitespace and comments so the name comparison sees the element
            // tag.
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

            // Loops until the closing InfoStreamFrame tag; each frame's Read stops on its own end
            // tag, which the next Read here steps past.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                // Self-closing elements, such as an Items block with no frames, are skipped,
                // leaving the matching value as it was.
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    if ("Stream" == reader.Name)
                        Stream = new Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();

                    else if ("Items" == reader.Name)
                    {
                        // The count drives how many frame elements are read; a missing attribute
                        // makes int.Parse throw.
                        int iCount = int.Parse(reader.GetAttribute("Count"));

                        for (int i = 0; i < iCount; i++)
                        {
                            InfoFrame frame = new InfoFrame();
                            frame.Read(reader);

                            Entities.Add(frame);
                        }
                    }
                }
            }
        }
    }
}
