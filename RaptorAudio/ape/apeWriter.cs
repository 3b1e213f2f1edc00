/*
 * Encodes audio into an APE file through the native encoder in ape_encDll, then tags that file.
 * The constructor opens an encoder handle with fixed stereo, 16-bit, 44100 Hz settings and a
 * compression level taken from the options. Write passes byte chunks to that handle. Close shuts
 * the encoder and, unless cancelled, reopens the same file with the tag writer to add title,
 * artist and album from the ID3v2 tag, so all writes must come before Close.
 */
using System;
using System.Text;
using RaptorAudio;
using RaptorAudio.Lame;
using System.Windows.Forms;

namespace RaptorAudio.ape
{
    public class apeWriter : AudioWriter
    {
        /// <summary>
        /// Native encoder handle; zero means none was opened, and Write and Close then make no
        /// native calls.
        /// </summary>
        private IntPtr moEncoder = IntPtr.Zero;
        private ID3v2 moID3Tag;
        private String msFileName;


        public apeWriter(String fsFileName, ID3v2 foID3Tag, UI.APEOptionMap foOptions)
        {
            moID3Tag = foID3Tag;
            msFileName = fsFileName;
            ape_audio_info loSettings;
            loSettings.channels = 2;
            loSettings.bitsPerSample = 16;
            loSettings.sampleRate = 44100;
            loSettings.compressionLevel = getCompressionLevel(foOptions);

            // The path goes to native code as UTF-16 bytes ending in a two-byte null, the same
            // form createTags uses for every field name and value.
            moEncoder = ape_encDll.APE_encoder_init(Encoding.Unicode.GetBytes(fsFileName + "\0"), loSettings);
        }

        public override void Close(bool fboolCancel)
        {
            if (this.moEncoder != IntPtr.Zero)
            {
                ape_encDll.APE_encoder_deinit(moEncoder);

                // Tags are written only after deinit, so the tag writer opens the finished file
                // rather than one still being encoded.
                if (!fboolCancel)
                    this.createTags();
            }
            base.Close();
        }

        public override void Write(byte[] foBuffer, int fiIndex, int fiCount)
        {
            // Without an encoder handle, incoming data is dropped silently. The encoder takes the
            // fiCount bytes from fiIndex.
            if (this.moEncoder != IntPtr.Zero) 
            {
                // The native call reads from the start of the array it gets, so the requested
                // slice is first copied to offset zero.
                byte[] lbyChunk = new byte[fiCount];
                Array.Copy(foBuffer, fiIndex, lbyChunk, 0, fiCount);
                ape_encDll.APE_encode_chunk(moEncoder, lbyChunk, fiCount);
            }
        }
        public override void Write(byte[] foBuffer)
        {
            Write(foBuffer, 0, foBuffer.Length);
        }

        private void createTags()
        {
            IntPtr loTag = ape_encDll.APE_tagwriter_init(Encoding.Unicode.GetBytes(msFileName + "\0"));

            //add fields
            ape_encDll.APE_add_tag(loTag, Encoding.Unicode.GetBytes(ape_encDll.APE_TAG_FIELD_TITLE + "\0"), Encoding.Unicode.GetBytes(moID3Tag.Title + "\0")); 
            ape_encDll.APE_add_tag(loTag, Encoding.Unicode.GetBytes(ape_encDll.APE_TAG_FIELD_ARTIST + "\0"), Encoding.Unicode.GetBytes(moID3Tag.Artist + "\0"));
            ape_encDll.APE_add_tag(loTag, Encoding.Unicode.GetBytes(ape_encDll.APE_TAG_FIELD_ALBUM + "\0"),  Encoding.Unicode.GetBytes(moID3Tag.Album + "\0"));

            //finish writing
            ape_encDll.APE_tagwriter_deinit(loTag);
        }

        private int getCompressionLevel(UI.APEOptionMap foOptions)
        {
            int liCompression;
            liCompression = int.Parse((String)foOptions[UI.APEOptionMap.COMPRESSION]);
            // The option value maps onto the level constants: "0" gives 1000 (fast), "2" gives
            // 3000 (high), "4" gives 5000 (insane).
            return (liCompression + 1) * 1000;
        }
    }
}
