/*
 * Declares the entry points of ape_enc.dll and the constants passed to them. Encoding runs as
 * APE_encoder_init, any number of APE_encode_chunk calls, then APE_encoder_deinit on the returned
 * handle. Tagging is a separate init, APE_add_tag, deinit sequence on its own handle.
 */
using System;
using System.Runtime.InteropServices;

namespace RaptorAudio.ape
{
    /// <summary>
    /// Passed by value to APE_encoder_init with the default sequential layout, so reordering these
    /// fields changes what the native side reads.
    /// </summary>
    public struct ape_audio_info
    {
        public int channels;
        public int sampleRate;
        public int bitsPerSample;
        public int compressionLevel;
    }


    public class ape_encDll
    {
        //encoder
        [DllImport("ape_enc.dll")]
        public static extern IntPtr APE_encoder_init(byte[] fsFileName, ape_audio_info foSetup);

        [DllImport("ape_enc.dll")]
        public static extern void APE_encoder_deinit(IntPtr foEncoder);

        [DllImport("ape_enc.dll")]
        public static extern void APE_encode_chunk(IntPtr foEncoder, byte[] foData, int fiNumBytes);

        //tagwriter
        [DllImport("ape_enc.dll")]
        public static extern IntPtr APE_tagwriter_init(byte[] fsFileName);

        [DllImport("ape_enc.dll")]
        public static extern void APE_add_tag(IntPtr foTag, byte[] fsFieldName, byte[] fsFieldValue);

        [DllImport("ape_enc.dll")]
        public static extern void APE_tagwriter_deinit(IntPtr foTag);


        //Compression Levels
        public static int COMPRESSION_LEVEL_FAST = 1000;
        /// <summary>
        /// Levels step by 1000 from FAST; apeWriter computes its value as (option + 1) * 1000
        /// instead of reading these fields.
        /// </summary>
        public static int COMPRESSION_LEVEL_NORMAL = 2000;
        public static int COMPRESSION_LEVEL_HIGH = 3000;
        public static int COMPRESSION_LEVEL_EXTRA_HIGH = 4000;
        public static int COMPRESSION_LEVEL_INSANE = 5000;


        //Tag Fields
        public static String APE_TAG_FIELD_TITLE = "Title";
        public static String APE_TAG_FIELD_ARTIST ="Artist";
        public static String APE_TAG_FIELD_ALBUM ="Album";
        public static String APE_TAG_FIELD_GENRE ="Genre";
    }
}
