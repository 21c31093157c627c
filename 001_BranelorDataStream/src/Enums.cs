/*
 * Declares the stream kinds and a sub-type enum for each kind. Every enum except enStreamType has
 * the single member Undefined, which is also its default value.
 */
namespace Branelor.DataStream
{
    public enum enStreamType
    {
        Analog,
        Event,
        Frame,
        Segment,
        Spike,
        TimeStamp
    }

    public enum enUnit { Undefined }
    public enum enRawDataType { Undefined }
    public enum enSegmentType { Undefined }
    public enum enAnalogSubType { Undefined }
    public enum enEventSubType { Undefined }
    public enum enFrameSubType { Undefined }
    public enum enSegmentSubType { Undefined }
    public enum enSpikeSubType { Undefined }
    public enum enTimeStampSubType { Undefined }
}
