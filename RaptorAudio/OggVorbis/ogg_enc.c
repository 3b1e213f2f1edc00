/*
 * ogg_enc: the native side of VorbisWriter and flacWriter (ogg_enc-CS.cs, flac-CS.cs), on
 * libvorbisenc, libogg and libFLAC. Each call hands back the bytes it produced, which stay valid
 * until the next call.
 */
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <vorbis/vorbisenc.h>
#include <FLAC/stream_encoder.h>
#include <FLAC/metadata.h>

typedef struct { unsigned char *data; int size; int capacity; } out_buf;

static void out_append(out_buf *b, const unsigned char *p, int n)
{
	if (b->size + n > b->capacity) {
		b->capacity = (b->size + n) * 2;
		b->data = realloc(b->data, b->capacity);
	}
	memcpy(b->data + b->size, p, n);
	b->size += n;
}

static void out_init(out_buf *b)
{
	b->size = 0;
	b->capacity = 65536;
	b->data = malloc(b->capacity);
}

/* Vorbis */

typedef struct { int channels; int sampleRate; int bitsPerSample; int mode; float modeValue; } vorbis_audio_info;
typedef struct { unsigned char *data; int size; } vorbis_buffer;

typedef struct {
	vorbis_info vi;
	vorbis_comment vc;
	vorbis_dsp_state vd;
	vorbis_block vb;
	ogg_stream_state os;
	out_buf out;
} vorbis_encoder;

enum { MODE_VBR = 1, MODE_ABR = 2, MODE_CBR = 3 };

/* what the last deinit produced, kept until the next one */
static out_buf g_vorbis_last;

static void vorbis_hand_out(out_buf *b, vorbis_buffer *fo)
{
	fo->data = b->data;
	fo->size = b->size;
}

void *vorbis_encoder_init(vorbis_audio_info info)
{
	vorbis_encoder *e = calloc(1, sizeof *e);
	long rate = (long)info.modeValue;
	int ret;
	vorbis_info_init(&e->vi);
	if (info.mode == MODE_VBR)
		ret = vorbis_encode_init_vbr(&e->vi, info.channels, info.sampleRate, info.modeValue);
	else if (info.mode == MODE_ABR)
		ret = vorbis_encode_init(&e->vi, info.channels, info.sampleRate, -1, rate, -1);
	else
		ret = vorbis_encode_init(&e->vi, info.channels, info.sampleRate, rate, rate, rate);
	if (ret != 0) {
		/* a rate below what Vorbis can keep at this sample rate: its lowest quality instead */
		vorbis_info_clear(&e->vi);
		vorbis_info_init(&e->vi);
		vorbis_encode_init_vbr(&e->vi, info.channels, info.sampleRate, 0.0f);
	}
	vorbis_comment_init(&e->vc);
	out_init(&e->out);
	return e;
}

void vorbis_encoder_add_tag(void *h, const char *tag)
{
	vorbis_comment_add(&((vorbis_encoder *)h)->vc, tag);
}

static void vorbis_pages(vorbis_encoder *e, int flush)
{
	ogg_page og;
	while (flush ? ogg_stream_flush(&e->os, &og) : ogg_stream_pageout(&e->os, &og)) {
		out_append(&e->out, og.header, og.header_len);
		out_append(&e->out, og.body, og.body_len);
	}
}

void vorbis_encoder_createHeader(void *h, vorbis_buffer *fo)
{
	vorbis_encoder *e = h;
	ogg_packet header, comments, codebooks;
	vorbis_analysis_init(&e->vd, &e->vi);
	vorbis_block_init(&e->vd, &e->vb);
	srand((unsigned)time(NULL));
	ogg_stream_init(&e->os, rand());
	vorbis_analysis_headerout(&e->vd, &e->vc, &header, &comments, &codebooks);
	ogg_stream_packetin(&e->os, &header);
	ogg_stream_packetin(&e->os, &comments);
	ogg_stream_packetin(&e->os, &codebooks);
	e->out.size = 0;
	vorbis_pages(e, 1);
	vorbis_hand_out(&e->out, fo);
}

static void vorbis_drain(vorbis_encoder *e)
{
	ogg_packet op;
	while (vorbis_analysis_blockout(&e->vd, &e->vb) == 1) {
		vorbis_analysis(&e->vb, NULL);
		vorbis_bitrate_addblock(&e->vb);
		while (vorbis_bitrate_flushpacket(&e->vd, &op)) {
			ogg_stream_packetin(&e->os, &op);
			vorbis_pages(e, 0);
		}
	}
}

/* bytes of interleaved 16-bit little-endian stereo samples */
void vorbis_encode_chunk(void *h, unsigned char *readbuffer, int bytes, vorbis_buffer *fo)
{
	vorbis_encoder *e = h;
	int n = bytes / 4, i;
	float **buffer = vorbis_analysis_buffer(&e->vd, n);
	for (i = 0; i < n; i++) {
		buffer[0][i] = (short)(readbuffer[4 * i] | readbuffer[4 * i + 1] << 8) / 32768.f;
		buffer[1][i] = (short)(readbuffer[4 * i + 2] | readbuffer[4 * i + 3] << 8) / 32768.f;
	}
	vorbis_analysis_wrote(&e->vd, n);
	e->out.size = 0;
	vorbis_drain(e);
	vorbis_hand_out(&e->out, fo);
}

/* ends the stream: the last pages, with the end of stream, are handed out */
void vorbis_encoder_deinit(void *h, vorbis_buffer *fo)
{
	vorbis_encoder *e = h;
	e->out.size = 0;
	vorbis_analysis_wrote(&e->vd, 0);
	vorbis_drain(e);
	vorbis_pages(e, 1);
	free(g_vorbis_last.data);
	g_vorbis_last = e->out;
	ogg_stream_clear(&e->os);
	vorbis_block_clear(&e->vb);
	vorbis_dsp_clear(&e->vd);
	vorbis_comment_clear(&e->vc);
	vorbis_info_clear(&e->vi);
	free(e);
	vorbis_hand_out(&g_vorbis_last, fo);
}

/* FLAC */

typedef struct { unsigned char *data; unsigned size; unsigned dataSize; } ByteBuffer;

typedef struct {
	FLAC__StreamEncoder *enc;
	FLAC__StreamMetadata *tags;
	FLAC__StreamMetadata_StreamInfo info;
	out_buf out;
	out_buf header;
	out_buf tail;
	int finishing;
} flac_encoder;

static out_buf g_flac_last;

static void flac_hand_out(out_buf *b, ByteBuffer *fo)
{
	fo->data = b->data;
	fo->size = b->capacity;
	fo->dataSize = b->size;
}

static FLAC__StreamEncoderWriteStatus flac_write(const FLAC__StreamEncoder *enc, const FLAC__byte buffer[],
	size_t bytes, unsigned samples, unsigned frame, void *client)
{
	flac_encoder *e = client;
	out_append(e->finishing ? &e->tail : &e->out, buffer, (int)bytes);
	return FLAC__STREAM_ENCODER_WRITE_STATUS_OK;
}

static void flac_metadata(const FLAC__StreamEncoder *enc, const FLAC__StreamMetadata *metadata, void *client)
{
	if (metadata->type == FLAC__METADATA_TYPE_STREAMINFO)
		((flac_encoder *)client)->info = metadata->data.stream_info;
}

void *FLAC_encoder_init(int level)
{
	flac_encoder *e = calloc(1, sizeof *e);
	e->enc = FLAC__stream_encoder_new();
	FLAC__stream_encoder_set_channels(e->enc, 2);
	FLAC__stream_encoder_set_bits_per_sample(e->enc, 16);
	FLAC__stream_encoder_set_sample_rate(e->enc, 44100);
	FLAC__stream_encoder_set_compression_level(e->enc, level);
	e->tags = FLAC__metadata_object_new(FLAC__METADATA_TYPE_VORBIS_COMMENT);
	out_init(&e->out);
	out_init(&e->header);
	out_init(&e->tail);
	return e;
}

/* "KEY=value" as a Vorbis comment */
void FLAC_encoder_add_tag(void *h, const char *tag, int length)
{
	FLAC__StreamMetadata_VorbisComment_Entry entry;
	entry.entry = (FLAC__byte *)tag;
	entry.length = (FLAC__uint32)strlen(tag);
	FLAC__metadata_object_vorbiscomment_append_comment(((flac_encoder *)h)->tags, entry, 1);
}

void FLAC_encoder_createHeader(void *h, ByteBuffer *fo)
{
	flac_encoder *e = h;
	FLAC__stream_encoder_set_metadata(e->enc, &e->tags, 1);
	e->out.size = 0;
	FLAC__stream_encoder_init_stream(e->enc, flac_write, NULL, NULL, flac_metadata, e);
	out_append(&e->header, e->out.data, e->out.size);
	flac_hand_out(&e->out, fo);
}

/* interleaved stereo samples, count of them in all */
void FLAC_encode_chunk(void *h, int *samples, int count, ByteBuffer *fo)
{
	flac_encoder *e = h;
	e->out.size = 0;
	FLAC__stream_encoder_process_interleaved(e->enc, (const FLAC__int32 *)samples, count / 2);
	flac_hand_out(&e->out, fo);
}

/* ends the encoding: the last frame goes to the tail, the final STREAMINFO into the header */
static void flac_finish(flac_encoder *e)
{
	FLAC__StreamMetadata_StreamInfo *si = &e->info;
	unsigned char *p = e->header.data + 8;
	FLAC__uint64 x;
	int i;
	if (e->finishing)
		return;
	e->finishing = 1;
	FLAC__stream_encoder_finish(e->enc);
	p[0] = si->min_blocksize >> 8; p[1] = si->min_blocksize;
	p[2] = si->max_blocksize >> 8; p[3] = si->max_blocksize;
	p[4] = si->min_framesize >> 16; p[5] = si->min_framesize >> 8; p[6] = si->min_framesize;
	p[7] = si->max_framesize >> 16; p[8] = si->max_framesize >> 8; p[9] = si->max_framesize;
	x = (FLAC__uint64)si->sample_rate << 44 | (FLAC__uint64)(si->channels - 1) << 41
		| (FLAC__uint64)(si->bits_per_sample - 1) << 36 | (si->total_samples & 0xFFFFFFFFFULL);
	for (i = 0; i < 8; i++)
		p[10 + i] = (unsigned char)(x >> (56 - 8 * i));
	memcpy(p + 18, si->md5sum, 16);
}

/* the header again, as long as the first, with the final STREAMINFO */
void FLAC_encoder_replaceHeader(void *h, ByteBuffer *fo)
{
	flac_encoder *e = h;
	flac_finish(e);
	e->out.size = 0;
	out_append(&e->out, e->header.data, e->header.size);
	flac_hand_out(&e->out, fo);
}

/* hands out the last frame and frees the encoder */
void FLAC_encoder_deinit(void *h, ByteBuffer *fo)
{
	flac_encoder *e = h;
	flac_finish(e);
	free(g_flac_last.data);
	g_flac_last = e->tail;
	FLAC__stream_encoder_delete(e->enc);
	FLAC__metadata_object_delete(e->tags);
	free(e->out.data);
	free(e->header.data);
	free(e);
	flac_hand_out(&g_flac_last, fo);
}
