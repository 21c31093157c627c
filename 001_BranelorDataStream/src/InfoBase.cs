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

        public abstract void Write(XmlWriter writer);
        public abstract void Read(XmlReader reader);
    }
}
