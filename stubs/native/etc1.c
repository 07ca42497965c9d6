/* Stand-in for the native ETC1 compressor library (libetc1_codec.so): a plain ETC1 encoder, one base colour a 4x4 block, each pixel taking the nearest of the block's four brightness steps. */
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef struct {
    int width, height, mips;
    const uint8_t **levels; /* RGBA, 4 bytes a pixel, one pointer a mip level */
    uint8_t *data;
    size_t size;
} compressor;

void InitLibrary_ETC1(void) {}

static int level_dim(int d, int m) { d >>= m; return d < 1 ? 1 : d; }
static size_t level_size(int w, int h) { return (size_t)((w + 3) / 4) * (size_t)((h + 3) / 4) * 8; }

void *GenTextureCompressor(int width, int height, int mips, const uint8_t **levels)
{
    compressor *c = calloc(1, sizeof *c);
    int m;
    if (!c) return NULL;
    c->width = width; c->height = height; c->mips = mips;
    c->levels = malloc(sizeof *c->levels * (size_t)(mips > 0 ? mips : 1));
    for (m = 0; m < mips; m++) {
        c->levels[m] = levels[m];
        c->size += level_size(level_dim(width, m), level_dim(height, m));
    }
    return c;
}

/* Individual mode, codeword table 0 (steps +2, +8, -2, -8) for both halves. */
static void encode_block(const uint8_t *rgba, int w, int h, int bx, int by, uint8_t *out)
{
    static const int step[4] = { 2, 8, -2, -8 };
    int sum[3] = { 0, 0, 0 }, n = 0, x, y, k, base[3];
    uint32_t msb = 0, lsb = 0;
    for (y = 0; y < 4; y++)
        for (x = 0; x < 4; x++) {
            int px = bx * 4 + x, py = by * 4 + y;
            if (px >= w || py >= h) continue;
            for (k = 0; k < 3; k++) sum[k] += rgba[((size_t)py * w + px) * 4 + k];
            n++;
        }
    for (k = 0; k < 3; k++) base[k] = (sum[k] / (n ? n : 1)) >> 4;
    for (x = 0; x < 4; x++)
        for (y = 0; y < 4; y++) {
            int px = bx * 4 + x, py = by * 4 + y, best = 0, i, d = 0;
            if (px < w && py < h) {
                for (k = 0; k < 3; k++) d += rgba[((size_t)py * w + px) * 4 + k] - base[k] * 17;
                d /= 3;
                for (i = 1; i < 4; i++) if (abs(d - step[i]) < abs(d - step[best])) best = i;
            }
            msb |= (uint32_t)(best >> 1) << (x * 4 + y);
            lsb |= (uint32_t)(best & 1) << (x * 4 + y);
        }
    out[0] = (uint8_t)(base[0] << 4 | base[0]);
    out[1] = (uint8_t)(base[1] << 4 | base[1]);
    out[2] = (uint8_t)(base[2] << 4 | base[2]);
    out[3] = 0; /* table 0 for both halves, individual mode, no flip */
    out[4] = (uint8_t)(msb >> 8); out[5] = (uint8_t)msb;
    out[6] = (uint8_t)(lsb >> 8); out[7] = (uint8_t)lsb;
}

void CompressTexture(compressor *c)
{
    uint8_t *p;
    int m, bx, by;
    if (!c || c->data) return;
    p = c->data = malloc(c->size ? c->size : 1);
    for (m = 0; m < c->mips; m++) {
        int w = level_dim(c->width, m), h = level_dim(c->height, m);
        for (by = 0; by < (h + 3) / 4; by++)
            for (bx = 0; bx < (w + 3) / 4; bx++, p += 8)
                encode_block(c->levels[m], w, h, bx, by, p);
    }
}

int GetCompressedDataSize(compressor *c) { return c ? (int)c->size : 0; }

void CopyCompressedData(compressor *c, uint8_t *out)
{
    if (c && c->data && out) memcpy(out, c->data, c->size);
}
