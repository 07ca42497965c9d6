/* Stand-in for the native pvrtc_codec library (libpvrtc_codec.so): a plain PVRTC 4bpp encoder, one flat colour a 4x4 block. */
#include <stdlib.h>
#include <stdint.h>

void InitLibrary_PVRTC(void) {}

/* Block index in the twiddled (Morton) order PVRTC stores its blocks in. */
static uint32_t twiddle(uint32_t x, uint32_t y, uint32_t bw, uint32_t bh)
{
    uint32_t min = bw < bh ? bw : bh, idx = 0, bit = 0, m;
    for (m = 1; m < min; m <<= 1, bit += 2) {
        if (y & m) idx |= 1u << bit;
        if (x & m) idx |= 1u << (bit + 1);
    }
    uint32_t rest = (bw > bh ? x : y) / min;
    return idx | rest << bit;
}

/* rgba: width*height*4 bytes; out: width*height/2 bytes (4 bits a pixel). */
void *EncodeToBuffer(const uint8_t *rgba, int width, int height, uint8_t *out)
{
    uint32_t bw = (uint32_t)width / 4, bh = (uint32_t)height / 4, bx, by;
    if (!rgba || !out || bw == 0 || bh == 0) return out;
    for (by = 0; by < bh; by++)
        for (bx = 0; bx < bw; bx++) {
            uint32_t sum[3] = { 0, 0, 0 }, i, j, k;
            for (j = 0; j < 4; j++)
                for (i = 0; i < 4; i++)
                    for (k = 0; k < 3; k++)
                        sum[k] += rgba[(((by * 4 + j) * (uint32_t)width) + bx * 4 + i) * 4 + k];
            uint32_t r = sum[0] / 16, g = sum[1] / 16, b = sum[2] / 16;
            /* opaque colour A (RGB554) and colour B (RGB555), modulation all zero: every pixel takes colour A */
            uint32_t a = 0x8000u | (r >> 3) << 10 | (g >> 3) << 5 | (b >> 4) << 1;
            uint32_t c = 0x8000u | (r >> 3) << 10 | (g >> 3) << 5 | (b >> 3);
            uint32_t colour = c << 16 | a;
            uint8_t *blk = out + (size_t)twiddle(bx, by, bw, bh) * 8;
            for (k = 0; k < 4; k++) { blk[k] = 0; blk[4 + k] = (uint8_t)(colour >> (8 * k)); }
        }
    return out;
}

/* Encodes into a buffer it allocates (width*height/2 bytes). */
void *TestEncoding(const uint8_t *rgba, int width, int height)
{
    uint8_t *out = calloc((size_t)width * (size_t)height / 2 + 8, 1);
    return out ? EncodeToBuffer(rgba, width, height, out) : NULL;
}
