/* Stand-in for the native TinyInflater library (libTinyInflater.so): a shim that does raw/zlib inflate with zlib. */
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

typedef int (*fill_cb)(unsigned char *buf, int bytes_to_fill, void *handle, int *bytes_available, int *has_more);
typedef int (*out_cb)(unsigned char *buf, int bytes_available, void *handle);
typedef void (*log_cb)(const char *message, void *handle);

enum { BAD_PARAM = -3, ADLER32_MISMATCH = -2, FAILED = -1, DONE = 0, NEEDS_MORE_INPUT = 1, HAS_MORE_OUTPUT = 2 };

typedef struct {
    z_stream zs;
    fill_cb fill; out_cb out; log_cb log; void *handle;
    unsigned char *in; int in_size;
    unsigned char *outbuf; int out_size;
    int has_more, done;
} state_t;

void InitLibrary_TinyInflater(void) {}

void *tinfl_decompress_callback_to_callback_state_create(fill_cb fill, int in_size, out_cb out, int out_size,
                                                         void *handle, int raw, log_cb log)
{
    if (!fill || !out || in_size <= 0 || out_size <= 0) return NULL;
    state_t *s = calloc(1, sizeof *s);
    if (!s) return NULL;
    s->fill = fill; s->out = out; s->log = log; s->handle = handle;
    s->in = malloc(in_size); s->in_size = in_size;
    s->outbuf = malloc(out_size); s->out_size = out_size;
    s->has_more = 1;
    if (!s->in || !s->outbuf || inflateInit2(&s->zs, raw ? -MAX_WBITS : MAX_WBITS) != Z_OK) {
        free(s->in); free(s->outbuf); free(s);
        return NULL;
    }
    s->zs.next_out = s->outbuf; s->zs.avail_out = out_size;
    return s;
}

static int fail(state_t *s, int status, const char *why)
{
    if (s->log) s->log(why, s->handle);
    s->done = 1;
    return status;
}

/* Hands the filled part of the output buffer to the caller; at most once a step. */
static int flush(state_t *s)
{
    int n = s->out_size - (int)s->zs.avail_out;
    if (n > 0 && !s->out(s->outbuf, n, s->handle)) return 0;
    s->zs.next_out = s->outbuf; s->zs.avail_out = s->out_size;
    return 1;
}

int tinfl_decompress_callback_to_callback_state_step(state_t *s)
{
    if (!s) return BAD_PARAM;
    if (s->done) return DONE;
    for (;;) {
        if (s->zs.avail_in == 0 && s->has_more) {
            int got = 0, more = 0;
            if (!s->fill(s->in, s->in_size, s->handle, &got, &more)) return fail(s, FAILED, "input callback failed");
            s->has_more = more;
            s->zs.next_in = s->in; s->zs.avail_in = got > 0 ? got : 0;
        }
        int ret = inflate(&s->zs, Z_NO_FLUSH);
        if (ret == Z_STREAM_END) {
            if (!flush(s)) return fail(s, FAILED, "output callback refused");
            s->done = 1;
            return DONE;
        }
        if (ret == Z_DATA_ERROR && s->zs.msg && strstr(s->zs.msg, "data check")) return fail(s, ADLER32_MISMATCH, s->zs.msg);
        if (ret == Z_BUF_ERROR && s->zs.avail_out != 0 && s->zs.avail_in == 0) {
            if (!s->has_more) return fail(s, FAILED, "truncated input");
            continue;
        }
        if (ret != Z_OK && ret != Z_BUF_ERROR) return fail(s, FAILED, s->zs.msg ? s->zs.msg : "inflate failed");
        if (s->zs.avail_out == 0) {
            if (!flush(s)) return fail(s, FAILED, "output callback refused");
            return HAS_MORE_OUTPUT;
        }
        if (s->zs.avail_in == 0) return NEEDS_MORE_INPUT;
    }
}

void tinfl_decompress_callback_to_callback_state_destroy(state_t *s)
{
    if (!s) return;
    inflateEnd(&s->zs);
    free(s->in); free(s->outbuf); free(s);
}

void tinfl_decompress_callback_to_callback(fill_cb fill, int in_size, out_cb out, int out_size,
                                           void *handle, int raw, log_cb log)
{
    state_t *s = tinfl_decompress_callback_to_callback_state_create(fill, in_size, out, out_size, handle, raw, log);
    while (tinfl_decompress_callback_to_callback_state_step(s) > 0) {}
    tinfl_decompress_callback_to_callback_state_destroy(s);
}
