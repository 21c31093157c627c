/*
 * Describes a spike stream: the shared identity from InfoStreamBase, a spike sub-type and a keyed
 * collection of InfoSpike entities. State changes of the collection are passed on as the base
 * EvtEntities event with this stream's type and Guid. Copy fills the target with cloned spikes.
 * Read and Write handle one XML element of header fields plus an Items block that carries a Count
 * attribute for the number of spikes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Branelor.DataStream;

namespace Branelor.DataStream
{
    public class InfoStreamSpike : InfoStreamBase
    {
        public enSpikeSubType DataSubType { get; set; }

        /// <summary>
        /// Set only in the constructor, so the EvtState subscription made there always applies to
        /// the collection in use.
        /// </summary>
        public StreamItems<InfoSpike> Entities { get; private set; }

        public InfoStreamSpike() : base()
        {
            name = "InfoStreamSpike";
            writeVersion = 1;

            Entities = new StreamItems<InfoSpike>();
            // This subscription is what makes entity changes visible to EvtEntities listeners.
            Entities.EvtState += OnEntitiesEvtState;
        }

        private void OnEntitiesEvtState()
        {
            SendEvtEntities();
        }

        public void Copy(InfoStreamSpike info)
        {
            // Copies the identity fields through the base class, then the sub-type.
            base.Copy(info);
            DataSubType = info.DataSubType;

            // Drops existing spikes first, so the target ends up with only the source's spikes.
            Entities.Clear();
            Dictionary<int, InfoSpike> infoEntities = info.Entities.GetItems();
            foreach (InfoSpike item in infoEntities.Values)
            {
                // Each spike is copied so source and target never share item objects.
                Entities.Add(item.Copy());
            }
        }
        public override InfoStreamBase Copy()
        {
            InfoStreamSpike info = new InfoStreamSpike();
            info.Copy(this);
            return info;
        }

        public override void Read(XmlReader reader)
        {
            // Spikes are cleared even if the element name check below throws.
            Entities.Clear();
            reader.Read();
            // MoveToContent skips whitespace and comments so the tag name can be checked.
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

            // Reads until the closing InfoStreamSpike tag; unrecognised child elements are
            // skipped.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                // Empty elements are ignored. An Items block written for zero spikes is
                // self-closing, so the collection stays empty.
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    if ("Stream" == reader.Name)
                        Stream = new Guid(reader.ReadString());
                    else if ("StreamType" == reader.Name)
                        StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), reader.ReadString());
                    else if ("SourceStream" == reader.Name)
                        SourceStream = new Guid(reader.ReadString());
                    else if ("DataSubType" == reader.Name)
                        DataSubType = (enSpikeSubType)Enum.Parse(typeof(enSpikeSubType), reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();

                    else if ("Items" == reader.Name)
                    {
                        // A missing Count attribute makes int.Parse throw; each InfoSpike.Read
                        // consumes exactly one spike element.
                        int iCount = int.Parse(reader.GetAttribute("Count"));

                        for (int i = 0; i < iCount; i++)
                        {
                            InfoSpike infoSpk = new InfoSpike();
                            infoSpk.Read(reader);

                            Entities.Add(infoSpk);
                        }
                    }
                }
            }
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("Stream", Stream.ToString());
            writer.WriteElementString("StreamType", StreamType.ToString());
            writer.WriteElementString("SourceStream", SourceStream.ToString());
            writer.WriteElementString("DataSubType", DataSubType.ToString());
            // Label needs to be non-null here; the base constructor gives it an empty string.
            writer.WriteElementString("Label", Label.ToString());

            writer.WriteStartElement("Items");
            Dictionary<int, InfoSpike> items = Entities.GetItems();
            // Count is written before the spikes so Read can loop over exactly that many.
            writer.WriteAttributeString("Count", items.Count.ToString());

            foreach (InfoSpike item in items.Values)
            {
                item.Write(writer);
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }
    }
}
