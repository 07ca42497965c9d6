/* Stand-in for the native Imaging library (libImaging.so): PNG row defiltering, row conversion to 32 bits a pixel (R, G, B, A bytes), bilinear resizing. */
#include <stdint.h>
#include <stdlib.h>

void InitLibrary_Imaging(void) {}

/* cur and prev hold bpp zero bytes, then the row: rowSize counts both. */
void PngDefilter(uint8_t *cur, int rowSize, const uint8_t *prev, int bpp, int filterType)
{
    int i;
    for (i = bpp; i < rowSize; i++) {
        int a = cur[i - bpp], b = prev[i], c = prev[i - bpp], p, pa, pb, pc;
        switch (filterType) {
        case 1: cur[i] += a; break;
        case 2: cur[i] += b; break;
        case 3: cur[i] += (a + b) / 2; break;
        case 4:
            p = a + b - c; pa = abs(p - a); pb = abs(p - b); pc = abs(p - c);
            cur[i] += (pa <= pb && pa <= pc) ? a : (pb <= pc ? b : c);
            break;
        default: return;
        }
    }
}

static void put(uint8_t *d, const uint8_t *palette, int index)
{
    d[0] = palette[index * 4]; d[1] = palette[index * 4 + 1]; d[2] = palette[index * 4 + 2]; d[3] = palette[index * 4 + 3];
}

/* Indices of bits each (1, 2 or 4), highest bits first; palette: 256 RGBA entries. */
static void indexed_bits(const uint8_t *src, uint8_t *dest, const uint8_t *palette, int width, int bits)
{
    int x, per = 8 / bits, mask = (1 << bits) - 1;
    for (x = 0; x < width; x++) {
        int shift = 8 - bits * (x % per + 1);
        put(dest + x * 4, palette, (src[x / per] >> shift) & mask);
    }
}

void TransformColor8_1bpp_32(const uint8_t *s, uint8_t *d, const uint8_t *p, int bytesPerRow, int width) { (void)bytesPerRow; indexed_bits(s, d, p, width, 1); }
void TransformColor8_2bpp_32(const uint8_t *s, uint8_t *d, const uint8_t *p, int bytesPerRow, int width) { (void)bytesPerRow; indexed_bits(s, d, p, width, 2); }
void TransformColor8_4bpp_32(const uint8_t *s, uint8_t *d, const uint8_t *p, int bytesPerRow, int width) { (void)bytesPerRow; indexed_bits(s, d, p, width, 4); }

void TransformColor8_32(const uint8_t *src, uint8_t *dest, const uint8_t *palette, int bytesPerRow)
{
    int x;
    for (x = 0; x < bytesPerRow; x++) put(dest + x * 4, palette, src[x]);
}

void TransformGrey8_32(const uint8_t *src, uint8_t *dest, int bytesPerRow)
{
    int x;
    for (x = 0; x < bytesPerRow; x++) { dest[x * 4] = dest[x * 4 + 1] = dest[x * 4 + 2] = src[x]; dest[x * 4 + 3] = 255; }
}

void TransformLA16_32(const uint8_t *src, uint8_t *dest, int bytesPerRow)
{
    int x;
    for (x = 0; x < bytesPerRow / 2; x++) { dest[x * 4] = dest[x * 4 + 1] = dest[x * 4 + 2] = src[x * 2]; dest[x * 4 + 3] = src[x * 2 + 1]; }
}

void TransformColor24_32(const uint8_t *src, uint8_t *dest, int bytesPerRow)
{
    int x;
    for (x = 0; x < bytesPerRow / 3; x++) { dest[x * 4] = src[x * 3]; dest[x * 4 + 1] = src[x * 3 + 1]; dest[x * 4 + 2] = src[x * 3 + 2]; dest[x * 4 + 3] = 255; }
}

/* 16 bits a sample, big-endian: the high byte of each. */
void TransformColor32_16bpp_32(const uint8_t *src, uint8_t *dest, int bytesPerRow)
{
    int i;
    for (i = 0; i < bytesPerRow / 2; i++) dest[i] = src[i * 2];
}

static uint8_t lerp(float a, float b, float f) { return (uint8_t)(a + (b - a) * f + 0.5f); }

/* cache: two source rows of sourceWidth pixels; writes one target row at dest + destOffset, each pixel between the two rows. */
static void cache_line(const uint8_t *cache, int sourceWidth, int lines, int targetWidth, float xRatio, uint8_t *dest, int destOffset, int bpp)
{
    int t, x, c;
    const uint8_t *r0 = cache, *r1 = cache + sourceWidth * bpp;
    for (t = 0; t < lines; t++, destOffset += targetWidth * bpp)
        for (x = 0; x < targetWidth; x++) {
            float sx = x * xRatio, fx;
            int x0 = (int)sx, x1 = x0 + 1 < sourceWidth ? x0 + 1 : sourceWidth - 1;
            fx = sx - x0;
            for (c = 0; c < bpp; c++) {
                float top = r0[x0 * bpp + c] + (r0[x1 * bpp + c] - r0[x0 * bpp + c]) * fx;
                float bottom = r1[x0 * bpp + c] + (r1[x1 * bpp + c] - r1[x0 * bpp + c]) * fx;
                dest[destOffset + x * bpp + c] = lerp(top, bottom, 0.5f);
            }
        }
}

void ResizeBilinearRGBA32CacheLine(const uint8_t *cache, int sourceWidth, int lines, int targetWidth, float xRatio, float yRatio, uint8_t *dest, int destOffset)
{
    (void)yRatio; cache_line(cache, sourceWidth, lines, targetWidth, xRatio, dest, destOffset, 4);
}

void ResizeBilinearRGB24CacheLine(const uint8_t *cache, int sourceWidth, int lines, int targetWidth, float xRatio, float yRatio, uint8_t *dest, int destOffset)
{
    (void)yRatio; cache_line(cache, sourceWidth, lines, targetWidth, xRatio, dest, destOffset, 3);
}

/* Scales a sourceWidth x sourceHeight RGB image into dest at (destX, destY), rows destRowWidth pixels long. */
void ResizeBilinearRGB24(const uint8_t *src, int sourceWidth, int sourceHeight, uint8_t *dest, int destX, int destY, int targetWidth, int targetHeight, int destRowWidth)
{
    int x, y, c;
    float xRatio = targetWidth > 0 ? (float)(sourceWidth - 1) / targetWidth : 0, yRatio = targetHeight > 0 ? (float)(sourceHeight - 1) / targetHeight : 0;
    for (y = 0; y < targetHeight; y++) {
        float sy = y * yRatio, fy;
        int y0 = (int)sy, y1 = y0 + 1 < sourceHeight ? y0 + 1 : sourceHeight - 1;
        fy = sy - y0;
        for (x = 0; x < targetWidth; x++) {
            float sx = x * xRatio, fx;
            int x0 = (int)sx, x1 = x0 + 1 < sourceWidth ? x0 + 1 : sourceWidth - 1;
            fx = sx - x0;
            for (c = 0; c < 3; c++) {
                const uint8_t *p = src + c;
                float top = p[(y0 * sourceWidth + x0) * 3] + (p[(y0 * sourceWidth + x1) * 3] - p[(y0 * sourceWidth + x0) * 3]) * fx;
                float bottom = p[(y1 * sourceWidth + x0) * 3] + (p[(y1 * sourceWidth + x1) * 3] - p[(y1 * sourceWidth + x0) * 3]) * fx;
                dest[((destY + y) * destRowWidth + destX + x) * 3 + c] = lerp(top, bottom, fy);
            }
        }
    }
}
