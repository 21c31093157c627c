using System;
using System.Xml;

namespace Branelor.DataStream
{
    /// <summary>
    /// Common header for all stream descriptions: identity, type, source stream, label and change
    /// events.
    /// </summary>
    public abstract class InfoStreamBase
    {
        public int Version
        {
            get { return writeVersion; }
        }

        public class EntitiesEventArgs : EventArgs
        {
            public EntitiesEventArgs(enStreamType type, Guid stream)
            {
                Type = type;
                Stream = stream;
            }

            public enStreamType Type { get; private set; }
            public Guid Stream { get; private set; }
        }
        public event Action<EntitiesEventArgs> EvtEntities;
        /// <summary>
        /// The event args carry the stream type and id as they are at the moment of raising, not at
        /// subscription.
        /// </summary>
        protected void SendEvtEntities() { if (EvtEntities != null) EvtEntities(new EntitiesEventArgs(StreamType, Stream)); }

        public event Action EvtTick;
        public void SendEvtTick() { if (EvtTick != null) EvtTick(); }
        public event Action EvtFilter;
        public void SendEvtFilter() { if (EvtFilter != null) EvtFilter(); }
        public event Action EvtConversionFactor;
        public void SendEvtConversionFactor() { if (EvtConversionFactor != null) EvtConversionFactor(); }
        public string Name
        {
            get { return name; }
        }
        public Guid Stream { get; set; }
        public enStreamType StreamType { get; set; }
        public Guid SourceStream { get; set; }
        public string Label { get; set; }

        protected string name = "";
        /// <summary>
        /// -1 until a subclass sets its own format version in its constructor.
        /// </summary>
        protected int writeVersion = -1;

        public InfoStreamBase()
        {
            Label = "";
        }

        public abstract InfoStreamBase Copy();
        /// <summary>
        /// Copies only the header fields; subclasses copy their own items and subtype after calling
        /// this.
        /// </summary>
        public void Copy(InfoStreamBase info)
        {
            this.Stream = info.Stream;
            this.StreamType = info.StreamType;
            this.SourceStream = info.SourceStream;
            this.Label = info.Label;
        }

        public abstract void Write(XmlWriter writer);
        public abstract void Read(XmlReader reader);
    }
}
