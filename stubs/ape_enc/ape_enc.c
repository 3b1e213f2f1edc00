/*
 * Stand-in for Monkey's Audio's ape_enc library, which no registry serves. The encoder does not
 * compress: it writes a plain file by the name it gets, the 8 bytes "APESTUB1", then channels,
 * sample rate, bits per sample and compression level as 32-bit little-endian integers (the level is
 * kept, not applied), then the PCM as given. The tag writer is real: it appends an APEv2 tag (header,
 * items, footer) with the fields it is given to the end of that file.
 * File names, fields and values come as NUL-terminated UTF-16; the program's backslashes in file
 * names are taken as separators, as on Windows.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int channels; int sampleRate; int bitsPerSample; int compressionLevel; } ape_audio_info;

/* NUL-terminated UTF-16 to a newly allocated UTF-8 string */
static char *utf8(const unsigned short *s)
{
	size_t n = 0, i = 0;
	char *out;
	while (s[n])
		n++;
	out = malloc(n * 3 + 1);
	for (; *s; s++) {
		unsigned c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
		if (c < 0x80)
			out[i++] = (char)c;
		else if (c < 0x800) {
			out[i++] = (char)(0xC0 | c >> 6);
			out[i++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			out[i++] = (char)(0xE0 | c >> 12);
			out[i++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[i++] = (char)(0x80 | (c & 0x3F));
		} else {
			out[i++] = (char)(0xF0 | c >> 18);
			out[i++] = (char)(0x80 | (c >> 12 & 0x3F));
			out[i++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[i++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[i] = 0;
	return out;
}

/* a file name, its backslashes made separators */
static char *path(const unsigned short *s)
{
	char *p = utf8(s), *c;
	for (c = p; *c; c++)
		if (*c == '\\')
			*c = '/';
	return p;
}

static void put32(unsigned char *p, unsigned v)
{
	p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24;
}

void *APE_encoder_init(const unsigned short *fileName, ape_audio_info setup)
{
	char *name = path(fileName);
	FILE *f = fopen(name, "wb");
	unsigned char header[24] = "APESTUB1";
	free(name);
	if (!f)
		return NULL;
	put32(header + 8, setup.channels);
	put32(header + 12, setup.sampleRate);
	put32(header + 16, setup.bitsPerSample);
	put32(header + 20, setup.compressionLevel);
	fwrite(header, 1, sizeof header, f);
	return f;
}

void APE_encode_chunk(void *encoder, const unsigned char *data, int bytes)
{
	fwrite(data, 1, bytes, encoder);
}

void APE_encoder_deinit(void *encoder)
{
	fclose(encoder);
}

typedef struct {
	char *fileName;
	unsigned char *items;
	unsigned size;
	unsigned count;
} ape_tag;

void *APE_tagwriter_init(const unsigned short *fileName)
{
	ape_tag *t = calloc(1, sizeof *t);
	t->fileName = path(fileName);
	return t;
}

/* one item: value size, flags (0: UTF-8 text), the key and a NUL, the value */
void APE_add_tag(void *tag, const unsigned short *field, const unsigned short *value)
{
	ape_tag *t = tag;
	char *key = utf8(field), *text = utf8(value);
	unsigned keyLength = strlen(key) + 1, textLength = strlen(text);
	t->items = realloc(t->items, t->size + 8 + keyLength + textLength);
	put32(t->items + t->size, textLength);
	put32(t->items + t->size + 4, 0);
	memcpy(t->items + t->size + 8, key, keyLength);
	memcpy(t->items + t->size + 8 + keyLength, text, textLength);
	t->size += 8 + keyLength + textLength;
	t->count++;
	free(key);
	free(text);
}

static void write_frame(FILE *f, ape_tag *t, unsigned flags)
{
	unsigned char frame[32] = "APETAGEX";
	put32(frame + 8, 2000);
	put32(frame + 12, t->size + 32);
	put32(frame + 16, t->count);
	put32(frame + 20, flags);
	memset(frame + 24, 0, 8);
	fwrite(frame, 1, sizeof frame, f);
}

/* appends the tag: header, items, footer */
void APE_tagwriter_deinit(void *tag)
{
	ape_tag *t = tag;
	FILE *f = fopen(t->fileName, "ab");
	if (f) {
		write_frame(f, t, 0x80000000u | 0x20000000u);
		fwrite(t->items, 1, t->size, f);
		write_frame(f, t, 0x80000000u);
		fclose(f);
	}
	free(t->items);
	free(t->fileName);
	free(t);
}
