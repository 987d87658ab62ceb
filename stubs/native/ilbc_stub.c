/*
 * ilbc_stub.c - THIS IS NOT iLBC.
 *
 * A stand-in for the native "codec/iLBC.dll" that src/RTP/Codecs/iLBC.cs imports, so that
 * BelbeVo can load and run its iLBC code path under Mono on Linux. It exports the same five
 * functions with the signatures iLBC.cs declares, and keeps the frame sizes of iLBC's 30 ms
 * mode (240 samples at 8000 Hz <-> 50 bytes), but the bitstream is its own and is NOT
 * interoperable with any real iLBC (RFC 3951) peer. Audio through it is heavily low-passed
 * but recognisable.
 *
 * Scheme ("group mean + mu-law"):
 *   encode: the 240 samples are split into 50 consecutive groups (group k covers samples
 *           [k*240/50, (k+1)*240/50), i.e. 4 or 5 samples); each group's mean is clamped to
 *           16 bits and stored as one G.711 mu-law byte. Effective rate 50 / 30 ms = 1667 Hz,
 *           so content below ~800 Hz survives (a 400 Hz tone stays a 400 Hz tone).
 *   decode: each byte is expanded back to a 16-bit value placed at its group's centre; the
 *           240 output samples are linearly interpolated between centres. The decoder keeps
 *           the last value of the previous frame so the interpolation is continuous across
 *           frames. Mode 0 (iLBC's "packet lost" mode) ignores the bytes and fades the last
 *           value out; any other mode (iLBC.cs passes 1) decodes normally.
 *
 * Exports (from iLBC.cs):
 *   void *iLBC_NewEncoder(void);                  - allocate encoder state (NULL on failure)
 *   void *iLBC_NewDecoder(void);                  - allocate decoder state (NULL on failure)
 *   void *iLBC_Free(void *p);                     - free either state; returns NULL
 *   void  iLBC_encode(unsigned char *bytes,       - 240 floats in, 50 bytes out
 *                     const float *block, void *enc);
 *   void  iLBC_decode(float *decblock,            - 50 bytes in, 240 floats out
 *                     const unsigned char *bytes, void *dec, int mode);
 * The float samples use the 16-bit range (iLBC.cs converts short <-> float directly); decoded
 * values stay within [-32768, 32767]. NULL pointers are tolerated (nothing is done).
 */
#include <stdlib.h>
#include <string.h>

#define FRAME_SAMPLES 240
#define FRAME_BYTES   50

#define MAGIC_ENC 0x454e4331u /* "ENC1" */
#define MAGIC_DEC 0x44454331u /* "DEC1" */

#define EXPORT __attribute__((visibility("default")))

struct stub_state {
	unsigned magic;
	float last;       /* decoder: last output sample of the previous frame */
};

/* G.711 mu-law, 16-bit linear input. */
static unsigned char mulaw_encode(int s)
{
	const int BIAS = 0x84, CLIP = 32635;
	int sign = 0, exponent, mantissa, mask;
	if (s < 0) {
		s = -s;
		sign = 0x80;
	}
	if (s > CLIP)
		s = CLIP;
	s += BIAS;
	exponent = 7;
	for (mask = 0x4000; (s & mask) == 0 && exponent > 0; mask >>= 1)
		exponent--;
	mantissa = (s >> (exponent + 3)) & 0x0f;
	return (unsigned char)~(sign | (exponent << 4) | mantissa);
}

static int mulaw_decode(unsigned char u)
{
	int t;
	u = (unsigned char)~u;
	t = ((u & 0x0f) << 3) + 0x84;
	t <<= (u & 0x70) >> 4;
	return (u & 0x80) ? (0x84 - t) : (t - 0x84);
}

static int group_start(int k) { return k * FRAME_SAMPLES / FRAME_BYTES; }

static float group_centre(int k)
{
	return 0.5f * (float)(group_start(k) + group_start(k + 1) - 1);
}

static float clamp16(float v)
{
	if (v > 32767.0f)
		return 32767.0f;
	if (v < -32768.0f)
		return -32768.0f;
	return v;
}

static void *new_state(unsigned magic)
{
	struct stub_state *s = calloc(1, sizeof *s);
	if (s != NULL)
		s->magic = magic;
	return s;
}

EXPORT void *iLBC_NewEncoder(void) { return new_state(MAGIC_ENC); }
EXPORT void *iLBC_NewDecoder(void) { return new_state(MAGIC_DEC); }

EXPORT void *iLBC_Free(void *p)
{
	if (p != NULL) {
		((struct stub_state *)p)->magic = 0;
		free(p);
	}
	return NULL;
}

EXPORT void iLBC_encode(unsigned char *bytes, const float *block, void *enc)
{
	int k, i;
	(void)enc; /* the scheme needs no encoder memory; the state exists for the API's sake */
	if (bytes == NULL || block == NULL)
		return;
	for (k = 0; k < FRAME_BYTES; k++) {
		int a = group_start(k), b = group_start(k + 1);
		float sum = 0.0f, mean;
		for (i = a; i < b; i++)
			sum += block[i];
		mean = clamp16(sum / (float)(b - a));
		bytes[k] = mulaw_encode((int)(mean >= 0 ? mean + 0.5f : mean - 0.5f));
	}
}

EXPORT void iLBC_decode(float *decblock, const unsigned char *bytes, void *dec, int mode)
{
	struct stub_state *st = dec;
	float v[FRAME_BYTES];
	float prev = (st != NULL) ? st->last : 0.0f;
	int i, k;

	if (decblock == NULL)
		return;

	if (mode == 0 || bytes == NULL) {
		/* lost frame: fade the last value out over the frame */
		for (i = 0; i < FRAME_SAMPLES; i++)
			decblock[i] = prev * (float)(FRAME_SAMPLES - 1 - i) / (float)FRAME_SAMPLES;
		if (st != NULL)
			st->last = 0.0f;
		return;
	}

	for (k = 0; k < FRAME_BYTES; k++)
		v[k] = (float)mulaw_decode(bytes[k]);

	k = 0;
	for (i = 0; i < FRAME_SAMPLES; i++) {
		float x = (float)i, out;
		while (k < FRAME_BYTES && group_centre(k) < x)
			k++;
		if (k == 0) {
			/* before the first centre: from the previous frame's last value (placed one
			 * group width before the first centre) to the first group value */
			float c0 = group_centre(0), w = (float)FRAME_SAMPLES / FRAME_BYTES;
			float t = (x - (c0 - w)) / w;
			out = prev + (v[0] - prev) * t;
		} else if (k == FRAME_BYTES) {
			out = v[FRAME_BYTES - 1]; /* after the last centre: hold */
		} else {
			float c0 = group_centre(k - 1), c1 = group_centre(k);
			float t = (x - c0) / (c1 - c0);
			out = v[k - 1] + (v[k] - v[k - 1]) * t;
		}
		decblock[i] = clamp16(out);
	}
	if (st != NULL)
		st->last = decblock[FRAME_SAMPLES - 1];
}
