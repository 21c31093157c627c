/*
 * Holds the metadata of one spike entity: timing intervals, tick, physical unit and raw data type,
 * plus a waveform length derived from them. Copy gives the target its own Unit instance. Write and
 * Read map the fields to and from one XML element, and Read sets the unit fields on the existing
 * Unit in place.
 */
using System;
using System.Xml;

namespace Branelor.DataStream
{
    public class InfoSpike : InfoBase
    {
        public long PreInterval { get; set; }
        public long PostInterval { get; set; }
        public long Tick { get; set; }
        public Branelor.DataStream.Unit Unit { get; set; }
        public enRawDataType DataType { get; set; }

        /// <summary>
        /// Gives the number of samples across both intervals. For example, PreInterval 1000,
        /// PostInterval 2000 and Tick 50 give (1000+2000)/50 = 60. Long division truncates any
        /// remainder, and a Tick of 0 makes the getter throw DivideByZeroException.
        /// </summary>
        public int WaveformLength
        {
            get { return (int)((PreInterval + PostInterval) / Tick); }
        }

        public InfoSpike() : base()
        {
            name = "InfoSpike";

            PreInterval = 0;
            PostInterval = 0;
            // Tick starts at -1, so with both default intervals at 0 the WaveformLength is 0 until
            // real values are set.
            Tick = -1;
            Unit = new Unit();
        }

        public InfoSpike Copy()
        {
            InfoSpike newInfo = new InfoSpike();
            newInfo.Copy(this);
            return newInfo;
        }

        public void Copy(InfoSpike info)
        {
            base.Copy(info);
            Tick = info.Tick;
            PreInterval = info.PreInterval;
            PostInterval = info.PostInterval;
            DataType = info.DataType;
            // The target receives a new Unit instance instead of the source's reference.
            Unit = new Unit(info.Unit);
        }

        public override void Write(XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Version", writeVersion.ToString());

            writer.WriteElementString("ID", ID.ToString());
            writer.WriteElementString("GroupID", GroupID.ToString());
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("Tick", Tick.ToString());
            // The unit is stored as two separate elements, exponent and type, which Read puts back
            // into the Unit this spike already holds.
            writer.WriteElementString("UnitExponent", Unit.Exponent.ToString());
            writer.WriteElementString("UnitType", Unit.Type.ToString());
            writer.WriteElementString("DataType", DataType.ToString());
            writer.WriteElementString("PreInterval", PreInterval.ToString());
            writer.WriteElementString("PostInterval", PostInterval.ToString());

            writer.WriteEndElement();
        }

        public override void Read(XmlReader reader)
        {
            reader.Read();
            // Moves to content past any whitespace so the element name can be compared.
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
                // Any other element name ends the read here, and no fields are touched.
                throw new FieldAccessException("Cannot read " + name);
            }

            // Reads child nodes until the closing InfoSpike tag; elements with unrecognised names
            // fall through and are ignored.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == name) break;

                // Empty elements are skipped, leaving the matching field at its current value.
                if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement == false)
                {
                    // Enum fields are parsed from the names ToString wrote. An unknown name or a
                    // malformed number throws and stops the read partway.
                    if ("ID" == reader.Name)
                        ID = int.Parse(reader.ReadString());
                    else if ("GroupID" == reader.Name)
                        GroupID = int.Parse(reader.ReadString());
                    else if ("Label" == reader.Name)
                        Label = reader.ReadString();
                    else if ("Tick" == reader.Name)
                        Tick = long.Parse(reader.ReadString());
                    else if ("UnitExponent" == reader.Name)
                        Unit.Exponent = int.Parse(reader.ReadString());
                    else if ("UnitType" == reader.Name)
                        Unit.Type = (enUnit)Enum.Parse(typeof(enUnit), reader.ReadString());
                    else if ("DataType" == reader.Name)
                        DataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), reader.ReadString());
                    else if ("PreInterval" == reader.Name)
                        PreInterval = long.Parse(reader.ReadString());
                    else if ("PostInterval" == reader.Name)
                        PostInterval = long.Parse(reader.ReadString());
                }
            }
        }
    }
}
