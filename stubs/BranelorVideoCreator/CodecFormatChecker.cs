// Replacement for the outside library BranelorVideoCreator: which codecs each container takes.
// Only the members the project calls.
using System.Collections.Generic;
using Codec = BranelorVideoCreator.VideoCreatorSettings.enCodec;
using Format = BranelorVideoCreator.VideoCreatorSettings.enFormat;

namespace BranelorVideoCreator
{
    public static class CodecFormatChecker
    {
        private static readonly Codec[] allCodecs = { Codec.MPEG1, Codec.MPEG4, Codec.MJPEG, Codec.H264, Codec.MSVC };
        private static readonly Codec[] mpegCodecs = { Codec.MPEG1, Codec.MPEG4, Codec.H264 };

        /// <summary>
        /// The codecs that ffmpeg's muxer for each container writes into a readable file.
        /// </summary>
        private static readonly Dictionary<Format, Codec[]> codecsByFormat = new Dictionary<Format, Codec[]>
        {
            { Format.AVI, allCodecs },
            { Format.MATROSKA, allCodecs },
            { Format.MATROSKA_VIDEO, allCodecs },
            { Format.QUICKTIME, allCodecs },
            { Format.MP4_VIDEO, new[] { Codec.MPEG1, Codec.MPEG4, Codec.MJPEG, Codec.H264 } },
            { Format.MPEG_VIDEO, mpegCodecs },
            { Format.MPEG_TRANSPORT, mpegCodecs },
        };

        public static bool IsValidCombination(Codec codec, Format format)
        {
            Codec[] codecs;
            return codecsByFormat.TryGetValue(format, out codecs) && System.Array.IndexOf(codecs, codec) >= 0;
        }
    }
}
