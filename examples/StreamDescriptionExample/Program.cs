/*
 * Round-trips an analog stream description through XML. It builds an InfoStreamAnalog with two
 * channels in group 1 and writes it to an indented file in the temp folder. It then reads that
 * file into a fresh instance and prints the header and each channel.
 */
using System;
using System.IO;
using System.Xml;
using Branelor.DataStream;

namespace StreamDescriptionExample
{
    /// <summary>
    /// Builds an analog stream with two channels, writes it as XML, reads it back and prints it.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            InfoStreamAnalog stream = new InfoStreamAnalog();
            // A new Guid is made on each run, so the printed stream id differs every time.
            stream.Stream = Guid.NewGuid();
            stream.StreamType = enStreamType.Analog;
            stream.Label = "Analog input";
            stream.Entities.Add(new InfoChannel { ID = 1, GroupID = 1, Label = "Channel 1" });
            stream.Entities.Add(new InfoChannel { ID = 2, GroupID = 1, Label = "Channel 2" });

            string file = Path.Combine(Path.GetTempPath(), "StreamDescriptionExample.xml");
            // Disposing the writer at the end of the using block flushes and closes the file
            // before the reader opens it.
            using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true }))
            {
                stream.Write(writer);
            }
            Console.WriteLine("Written to " + file);

            InfoStreamAnalog read = new InfoStreamAnalog();
            using (XmlReader reader = XmlReader.Create(file))
            {
                read.Read(reader);
            }

            // Name and Version are never set above, so they print whatever the read-back instance
            // holds.
            Console.WriteLine("Read back {0} '{1}' ({2}, {3}, version {4}):", read.Name, read.Label, read.StreamType, read.Stream, read.Version);
            // The foreach casts each item to InfoChannel and throws InvalidCastException on any
            // item of another type.
            foreach (InfoChannel channel in read.Entities.GetItems().Values)
            {
                Console.WriteLine("  {0}: ID {1}, GroupID {2}, Label '{3}'", channel.GetType().Name, channel.ID, channel.GroupID, channel.Label);
            }
        }
    }
}
