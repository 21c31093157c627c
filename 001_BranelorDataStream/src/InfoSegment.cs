/*
 * Holds one segment entry of a segment stream: its pre and post intervals, its type, the channels
 * it is drawn from and an optional frame. It also supports deep copying and an XML round trip.
 * Copy clones every source channel into a new dictionary. Write emits the scalar fields, then a
 * SourceChannels block, then a SourceFrames block only when a frame is attached. Read expects the
 * reader to sit just before its own element, consumes nodes up to the matching end tag, and hands
 * nested channels and the frame to their own Read. SegmentCount comes from a private counter only
 * while a frame is attached; otherwise it is the channel count.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Branelor.DataStream
{
    public class InfoSegment : InfoBase
    {
        /// <summary>
        /// Backing value for SegmentCount, read and assignable only while SourceFrame is non-null;
        /// it starts at 1.
        /// </summary>
        private int segmentCount = 1;

        public long PreInterval { get; set; }
        public long PostInterval { get; set; }
        public enSegmentType SegmentType { get; set; }
        public Dictionary<int, InfoChannel> SourceChannels { get; set; }
        public InfoFrame SourceFrame { get; set; }
        /// <summary>
        /// With no frame attached, for example with three source channels, the getter returns 3 and
        /// any assignment is dropped. With a frame attached, the getter returns segmentCount and
        /// the setter stores into it.
        /// </summary>
        public int SegmentCount
        {
            get { return SourceFrame != null ? segmentCount : SourceChannels.Count; }
            set { if (SourceFrame != null) { segmentCount = value; } }
        }

        public InfoSegment() : base()
        {
            writeVersion = 4;
            name = "InfoSegment";

            // Defaults are intervals of -1, an Undefined type, an empty channel dictionary and no
            // frame.
            PreInterval = -1;
            PostInterval = -1;
            SegmentType = enSegmentType.Undefined;
            SourceChannels = new Dictionary<int, InfoChannel>();
            SourceFrame = null;
        }

        public void Copy(InfoSegment info)
        {
            base.Copy(info);

            PreInterval = info.PreInterval;
            PostInterval = info.PostInterval;
            SegmentType = info.SegmentType;
            // This assignment runs against the target's own SourceFrame. On a target without a
            // frame it is ignored, and the target's count then follows its channel count.
            SegmentCount = info.SegmentCount;
            SourceChannels.Clear();
            foreach (int key in info.SourceChannels.Keys)
            {
                // Each channel is cloned, so the two segments never share InfoChannel objects; the
                // source's keys are reused as they stand.
                InfoChannel newChannel = new InfoChannel();
                newChannel.Copy(info.SourceChannels[key]);
                SourceChannels.Add(key, newChannel);
            }

            // Only an existing SourceFrame is overwritten, and only from a source that has one; Copy
            // never creates a frame, so a copy made from an empty instance keeps SourceFrame null.
            if (SourceFrame != null && info.SourceFrame != null)
            {
                SourceFrame.Copy(info.SourceFrame);
            }
        }
        /// <summary>
        /// The fresh instance has no frame, so the returned copy never carries a SourceFrame and
        /// its SegmentCount equals its channel count.
        /// </summary>
        public InfoSegment Copy()
        {
            InfoSegment ret = new InfoSegment();
            ret.Copy(this);
            return ret;
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("PreInterval", PreInterval.ToString());
            writer.WriteElementString("PostInterval", PostInterval.ToString());
            writer.WriteElementString("SegmentType", SegmentType.ToString());
            // Written through the getter, so without a frame this records the number of source
            // channels.
            writer.WriteElementString("SegmentCount", SegmentCount.ToString());

            writer.WriteStartElement("SourceChannels");
            // Count tells Read how many InfoChannel elements to consume from this block.
            writer.WriteAttributeString("Count", SourceChannels.Count.ToString());

            foreach (InfoChannel item in SourceChannels.Values)
            {
                item.Write(writer);
            }

            writer.WriteEndElement();

            // The whole frame block is left out when no frame is attached, and its Count is fixed
            // at 1 because a segment holds at most one frame.
            if(SourceFrame != null)
            {
                writer.WriteStartElement("SourceFrames");
                writer.WriteAttributeString("Count", "1");

                SourceFrame.Write(writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            reader.Read();
            // IsStartElement calls MoveToContent, which skips whitespace and comments so that
            // reader.Name below is the tag of the element just reached.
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
                // A wrong element name aborts the read with an exception before any field of this
                // segment is changed.
                throw new FieldAccessException("Cannot read " + name);
            }

            // Scans child nodes until this element's own end tag. A nested Read leaves the reader
            // on its own end tag, so the next Read here moves past it.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                // Empty elements are skipped, so a field whose element is empty keeps the value it
                // already had.
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    if ("ID" == reader.Name)
                        ID = int.Parse(reader.ReadString());
                    if ("GroupID" == reader.Name)
                        GroupID = int.Parse(reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                    else if ("PreInterval" == reader.Name)
                        PreInterval = long.Parse(reader.ReadString());
                    else if ("PostInterval" == reader.Name)
                        PostInterval = long.Parse(reader.ReadString());
                    else if ("SegmentType" == reader.Name)
                        SegmentType = (enSegmentType)Enum.Parse(typeof(enSegmentType), reader.ReadString());
                    else if ("SegmentCount" == reader.Name)
                        SegmentCount = int.Parse(reader.ReadString());
                    else if ("SourceChannels" == reader.Name)
                    {
                        // Channels are keyed by the ID they read. Two channels with the same ID
                        // make Add throw, and a missing Count attribute makes int.Parse throw.
                        SourceChannels.Clear();
                        int count = int.Parse(reader.GetAttribute("Count"));
                        for (int i = 0; i < count; i++)
                        {
                            InfoChannel chan = new InfoChannel();
                            chan.Read(reader);
                            SourceChannels.Add(chan.ID, chan);
                        }
                    }
                    // ad-hoc feature for little temp-solution, don't copy it
                    else if ("SourceFrames" == reader.Name)
                    {
                        // The frame block is read only into an already attached SourceFrame;
                        // otherwise it is read into a spare frame so its fields stay off this segment.
                        if(SourceFrame != null)
                        {
                            SourceFrame.Read(reader);
                        }
                        else
                        {
                            new InfoFrame().Read(reader);
                        }
                    }
                }
            }
        }
    }
}
