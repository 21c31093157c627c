/*
 * Checks the Branelor.DataStream info classes and DataQueue. For each of the six stream types
 * Build fills a stream with two items and fresh GUIDs; the round-trip and copy theories write it
 * to XML text, read or copy it back and compare the text, reaching the items by reflection through
 * Items because each stream class has its own Entities type. Further tests cover the segment count
 * rules, the exception on reading another class's element, and DataQueue's ordering and its start,
 * finish and clear behaviour.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Branelor.DataStream;
using Xunit;

namespace BranelorVideoRecorder.Tests
{
    public class DataStreamTests
    {
        /// <summary>
        /// The writer is disposed inside the using block, which flushes it into the StringWriter
        /// before the text is taken.
        /// </summary>
        private static string Xml(Action<XmlWriter> write)
        {
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text)) { write(writer); }
            return text.ToString();
        }

        private static void Read(Action<XmlReader> read, string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml))) { read(reader); }
        }

        /// <summary>
        /// Adds two items, IDs 1 and 2, both in group 7, labelled item1 and item2.
        /// </summary>
        private static void AddTwo<T>(StreamItems<T> items) where T : InfoBase, new()
        {
            for (int id = 1; id <= 2; id++)
                items.Add(new T { ID = id, GroupID = 7, Label = "item" + id });
        }

        /// <summary>
        /// Each case has its own block because s is a different stream class in each; default
        /// builds a TimeStamp stream, and would for any other type too.
        /// </summary>
        private static InfoStreamBase Build(enStreamType type)
        {
            InfoStreamBase stream;
            switch (type)
            {
                case enStreamType.Analog: { var s = new InfoStreamAnalog(); AddTwo(s.Entities); stream = s; break; }
                case enStreamType.Event: { var s = new InfoStreamEvent(); AddTwo(s.Entities); stream = s; break; }
                case enStreamType.Frame: { var s = new InfoStreamFrame(); AddTwo(s.Entities); stream = s; break; }
                case enStreamType.Segment: { var s = new InfoStreamSegment(); AddTwo(s.Entities); stream = s; break; }
                case enStreamType.Spike: { var s = new InfoStreamSpike(); AddTwo(s.Entities); stream = s; break; }
                default: { var s = new InfoStreamTimeStamp(); AddTwo(s.Entities); stream = s; break; }
            }
            // Fresh GUIDs give the round trip and the copy real values to carry.
            stream.Stream = Guid.NewGuid();
            stream.SourceStream = Guid.NewGuid();
            stream.StreamType = type;
            stream.Label = "stream";
            return stream;
        }

        /// <summary>
        /// Entities is reached by reflection since each stream class declares it with its own item
        /// type; GetItems is expected to return the items as an IDictionary.
        /// </summary>
        private static IDictionary Items(InfoStreamBase stream)
        {
            object entities = stream.GetType().GetProperty("Entities").GetValue(stream);
            return (IDictionary)entities.GetType().GetMethod("GetItems").Invoke(entities, null);
        }

        [Theory]
        [InlineData(enStreamType.Analog)]
        [InlineData(enStreamType.Event)]
        [InlineData(enStreamType.Frame)]
        [InlineData(enStreamType.Segment)]
        [InlineData(enStreamType.Spike)]
        [InlineData(enStreamType.TimeStamp)]
        public void StreamIsReadBackAsWritten(enStreamType type)
        {
            InfoStreamBase stream = Build(type);
            string xml = Xml(stream.Write);

            // A new instance of the same concrete class, made by its parameterless constructor,
            // reads the XML.
            InfoStreamBase read = (InfoStreamBase)Activator.CreateInstance(stream.GetType());
            Read(read.Read, xml);

            Assert.Equal(2, Items(read).Count);
            // Writing the read stream again must give identical text, so any field lost or altered
            // on reading shows up here.
            Assert.Equal(xml, Xml(read.Write));
        }

        [Theory]
        [InlineData(enStreamType.Analog)]
        [InlineData(enStreamType.Event)]
        [InlineData(enStreamType.Frame)]
        [InlineData(enStreamType.Segment)]
        [InlineData(enStreamType.Spike)]
        [InlineData(enStreamType.TimeStamp)]
        public void CopyIsFullAndSharesNoItems(enStreamType type)
        {
            InfoStreamBase stream = Build(type);
            InfoStreamBase copy = stream.Copy();

            Assert.Equal(Xml(stream.Write), Xml(copy.Write));
            // Every item of the copy is checked against every source item by reference, so a copy
            // that shares even one item fails.
            foreach (object item in Items(copy).Values)
                Assert.DoesNotContain(Items(stream).Values.Cast<object>(), source => ReferenceEquals(source, item));
        }

        [Fact]
        public void SegmentCountFollowsChannelsWithoutFrameAndIsKeptWithFrame()
        {
            InfoSegment segment = new InfoSegment { ID = 5 };
            segment.SourceChannels.Add(4, new InfoChannel { ID = 4 });
            // With one source channel and no frame, setting 3 is expected to give 1, the count
            // following the channels.
            segment.SegmentCount = 3;
            Assert.Equal(1, segment.SegmentCount);

            segment.SourceFrame = new InfoFrame { ID = 9 };
            // With a frame the set value 3 is kept and written out.
            segment.SegmentCount = 3;
            string xml = Xml(segment.Write);

            // The target has a SourceFrame before reading, so the frame block's fields, the count
            // 3 and frame ID 9, are taken.
            InfoSegment withFrame = new InfoSegment { SourceFrame = new InfoFrame() };
            Read(withFrame.Read, xml);
            Assert.Equal(3, withFrame.SegmentCount);
            Assert.Equal(9, withFrame.SourceFrame.ID);

            // Without a frame the frame block is passed over and its fields stay off the segment.
            InfoSegment withoutFrame = new InfoSegment();
            Read(withoutFrame.Read, xml);
            Assert.Equal(1, withoutFrame.SegmentCount);
            Assert.Equal(5, withoutFrame.ID);
            Assert.Equal(4, withoutFrame.SourceChannels[4].ID);

            // Copying a segment without a frame leaves the target's frame as it is.
            withFrame.Copy(withoutFrame);
            Assert.Equal(9, withFrame.SourceFrame.ID);
        }

        [Fact]
        public void ReadingAnotherElementThrows()
        {
            // Reading XML written by another class throws FieldAccessException, both for two
            // stream classes and for a channel read from a frame.
            Assert.Throws<FieldAccessException>(() => Read(new InfoStreamAnalog().Read, Xml(new InfoStreamEvent().Write)));
            Assert.Throws<FieldAccessException>(() => Read(new InfoChannel().Read, Xml(new InfoFrame().Write)));
        }

        [Fact]
        public void DataQueueHandsOnItemsInOrder()
        {
            DataQueue<int> queue = new DataQueue<int>();
            BlockingCollection<int> received = new BlockingCollection<int>();
            queue.EvtData += (sender, item) => received.Add(item);
            // Items added before Start are held, then handed on in order once it runs.
            for (int i = 0; i < 100; i++)
                queue.Add(i);
            queue.Start();

            for (int i = 0; i < 100; i++)
            {
                // TryTake waits up to 5 s, so a stalled queue fails the test instead of hanging
                // it.
                Assert.True(received.TryTake(out int item, 5000));
                Assert.Equal(i, item);
            }
            queue.Finish();
        }

        [Fact]
        public void DataQueueFinishWaitsClearDropsStartResumes()
        {
            DataQueue<int> queue = new DataQueue<int>();
            BlockingCollection<int> received = new BlockingCollection<int>();
            ManualResetEventSlim entered = new ManualResetEventSlim();
            // entered shows the handler has begun; item 1 then sleeps 200 ms so Finish is called
            // while it is still being handled.
            queue.EvtData += (sender, item) => { entered.Set(); Thread.Sleep(item == 1 ? 200 : 0); received.Add(item); };
            queue.Start();
            queue.Add(1);
            Assert.True(entered.Wait(5000));

            // Finish is expected to wait for the running handler, so item 1 is already received
            // when it returns.
            queue.Finish();
            Assert.Single(received);
            // Item 2 is added while stopped and then dropped by Clear, so only item 3 is handed on
            // after Start.
            queue.Add(2);
            queue.Clear();
            queue.Add(3);
            queue.Start();

            Assert.True(received.TryTake(out int first, 5000));
            Assert.True(received.TryTake(out int next, 5000));
            Assert.Equal(new[] { 1, 3 }, new[] { first, next });
            queue.Finish();
            // The two takes emptied the collection, so this shows item 2 never arrived.
            Assert.Empty(received);
        }
    }
}
