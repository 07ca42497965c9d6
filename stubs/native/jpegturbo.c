/* Stand-in for the native jpeg-turbo library (libjpeg-turbo.so): a shim handing the decode to Debian's libjpeg-turbo. */
#include <stdio.h>
#include <stdlib.h>
#include <setjmp.h>
#include <jpeglib.h>

typedef void (*fill_cb)(unsigned char *buf, int *bytes_available, void **dummy, void *handle);
typedef void (*scanline_cb)(unsigned char *row, int bytes, void *handle);
typedef void (*header_cb)(int width, int height, int depth, int samples, void *handle);

typedef struct {
    struct jpeg_source_mgr pub;
    fill_cb fill; void *handle;
    JOCTET *buf; int size;
} source_t;

typedef struct { struct jpeg_error_mgr pub; jmp_buf jump; } error_t_;

static const JOCTET eoi[2] = { 0xFF, JPEG_EOI };

static void init_source(j_decompress_ptr c) { (void)c; }
static void term_source(j_decompress_ptr c) { (void)c; }

static boolean fill_input_buffer(j_decompress_ptr c)
{
    source_t *s = (source_t *)c->src;
    int n = s->size; void *dummy = NULL;
    s->fill(s->buf, &n, &dummy, s->handle);
    if (n <= 0) { /* end of data: end the image as libjpeg's own sources do */
        s->pub.next_input_byte = eoi; s->pub.bytes_in_buffer = 2;
    } else {
        s->pub.next_input_byte = s->buf; s->pub.bytes_in_buffer = (size_t)n;
    }
    return TRUE;
}

static void skip_input_data(j_decompress_ptr c, long n)
{
    while (n > 0) {
        if ((long)c->src->bytes_in_buffer >= n) { c->src->next_input_byte += n; c->src->bytes_in_buffer -= n; return; }
        n -= (long)c->src->bytes_in_buffer;
        fill_input_buffer(c);
    }
}

static void on_error(j_common_ptr c)
{
    char msg[JMSG_LENGTH_MAX];
    c->err->format_message(c, msg);
    fprintf(stderr, "jpeg-turbo: %s\n", msg);
    longjmp(((error_t_ *)c->err)->jump, 1);
}

void InitLibrary_JpegTurbo(void) {}

void Decompress_JpegTurbo(fill_cb fill, int buffersize, scanline_cb write, header_cb header, void *handle)
{
    struct jpeg_decompress_struct c;
    error_t_ err;
    source_t src = { 0 };
    JSAMPARRAY row = NULL;

    if (buffersize <= 0) buffersize = 4096;
    src.buf = malloc(buffersize);
    if (!src.buf) return;
    c.err = jpeg_std_error(&err.pub);
    err.pub.error_exit = on_error;
    if (setjmp(err.jump)) {
        jpeg_destroy_decompress(&c);
        free(src.buf);
        return;
    }
    jpeg_create_decompress(&c);
    src.fill = fill; src.handle = handle; src.size = buffersize;
    src.pub.init_source = init_source;
    src.pub.fill_input_buffer = fill_input_buffer;
    src.pub.skip_input_data = skip_input_data;
    src.pub.resync_to_restart = jpeg_resync_to_restart;
    src.pub.term_source = term_source;
    c.src = &src.pub;

    jpeg_read_header(&c, TRUE);
    c.out_color_space = c.num_components == 1 ? JCS_GRAYSCALE : JCS_RGB;
    jpeg_start_decompress(&c);
    header((int)c.output_width, (int)c.output_height, BITS_IN_JSAMPLE, c.output_components, handle);
    int stride = (int)c.output_width * c.output_components;
    row = (*c.mem->alloc_sarray)((j_common_ptr)&c, JPOOL_IMAGE, stride, 1);
    while (c.output_scanline < c.output_height) {
        jpeg_read_scanlines(&c, row, 1);
        write(row[0], stride, handle);
    }
    jpeg_finish_decompress(&c);
    jpeg_destroy_decompress(&c);
    free(src.buf);
}
