/* Stand-in for the maker's native "ffio" library, which can't be had: the exports that
 * 007's Nornevia classes (FrameReader.cs, FrameWriter.cs, ImageConverter.cs) import,
 * written over Debian's FFmpeg 5.1 (libavformat, libavcodec, libswscale, libswresample,
 * libavutil, libavdevice for capture formats such as "v4l2").
 * Audio travels in one fixed format everywhere (FrameReader's audio callback, waveplay's
 * queue, FrameWriter_encode_audio): interleaved signed 16-bit, 48000 Hz, stereo.
 * Built by stubs/Makefile into ffio.so. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <math.h>
#include <pthread.h>
#include <libavformat/avformat.h>
#include <libavcodec/avcodec.h>
#include <libavdevice/avdevice.h>
#include <libswscale/swscale.h>
#include <libswresample/swresample.h>
#include <libavutil/imgutils.h>
#include <libavutil/audio_fifo.h>
#include <libavutil/opt.h>

#define FFIO_SAMPLE_FMT AV_SAMPLE_FMT_S16
#define FFIO_SAMPLE_RATE 48000
#define FFIO_CHANNELS 2

typedef void (*ffio_msg_cb)(const char *msg);
typedef void (*ffio_before_iter_cb)(void);
typedef void (*ffio_acquire_buf_cb)(void **buffer, intptr_t linesize);
typedef void (*ffio_data_cb)(void *data, size_t size, double timestamp_sec);

static void msg(ffio_msg_cb cb, const char *fmt, ...)
{
    char buf[1024];
    va_list ap;
    if (!cb) return;
    va_start(ap, fmt);
    vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    cb(buf);
}

static const char *err2str(int err)
{
    static _Thread_local char buf[AV_ERROR_MAX_STRING_SIZE];
    av_strerror(err, buf, sizeof buf);
    return buf;
}

/* "k::v;k2::v2;" -> AVDictionary; the key "f" (container name) is taken out into *fmt_out. */
static AVDictionary *parse_optdict(const char *s, char **fmt_out)
{
    AVDictionary *d = NULL;
    if (!s) return NULL;
    char *copy = strdup(s), *save = NULL;
    for (char *item = strtok_r(copy, ";", &save); item; item = strtok_r(NULL, ";", &save)) {
        char *sep = strstr(item, "::");
        if (!sep) continue;
        *sep = 0;
        if (fmt_out && strcmp(item, "f") == 0) {
            free(*fmt_out);
            *fmt_out = strdup(sep + 2);
        } else {
            av_dict_set(&d, item, sep + 2, 0);
        }
    }
    free(copy);
    return d;
}

static void init_all(void)
{
    av_log_set_level(AV_LOG_ERROR);
    avdevice_register_all();
    avformat_network_init();
}

static void init_once(void)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, init_all);
}

/* ------------------------------------------------------------------ FrameReader */

typedef struct FrameReader {
    AVFormatContext *fmt;
    int vidx, aidx;
    AVCodecContext *vdec, *adec;
    ffio_msg_cb on_msg;
    double loop_lwr, loop_upr;
    volatile int exit_flag;
    int seek_gen;          /* bumped by every seek, so the loop drops what it was delivering */
    double skip_until;     /* after a seek, frames before this time are decoded but not delivered */
    struct SwsContext *sws;
    SwrContext *swr;
    AVFrame *frame;
    AVPacket *pkt;
    uint8_t *vbuf; int vbuf_size;
    uint8_t *abuf; int abuf_size;
} FrameReader;

static AVCodecContext *open_decoder(AVStream *st, ffio_msg_cb on_msg)
{
    const AVCodec *codec = avcodec_find_decoder(st->codecpar->codec_id);
    if (!codec) {
        msg(on_msg, "ffio: no decoder for %s", avcodec_get_name(st->codecpar->codec_id));
        return NULL;
    }
    AVCodecContext *c = avcodec_alloc_context3(codec);
    avcodec_parameters_to_context(c, st->codecpar);
    c->pkt_timebase = st->time_base;
    c->thread_count = 0;
    int ret = avcodec_open2(c, codec, NULL);
    if (ret < 0) {
        msg(on_msg, "ffio: cannot open decoder %s: %s", codec->name, err2str(ret));
        avcodec_free_context(&c);
    }
    return c;
}

void FrameReader_close(void *p);

void *FrameReader_open(const char *path, const char *optdict, const char *fmtname, ffio_msg_cb on_msg)
{
    init_once();
    if (!path) return NULL;
    const AVInputFormat *ifmt = NULL;
    if (fmtname && *fmtname) {
        ifmt = av_find_input_format(fmtname);
        if (!ifmt) {
            msg(on_msg, "ffio: unknown input format '%s'", fmtname);
            return NULL;
        }
    }
    FrameReader *r = calloc(1, sizeof *r);
    r->on_msg = on_msg;
    r->vidx = r->aidx = -1;
    r->loop_upr = -1;
    AVDictionary *opts = parse_optdict(optdict, NULL);
    int ret = avformat_open_input(&r->fmt, path, ifmt, &opts);
    av_dict_free(&opts);
    if (ret < 0) {
        msg(on_msg, "ffio: cannot open '%s': %s", path, err2str(ret));
        free(r);
        return NULL;
    }
    if ((ret = avformat_find_stream_info(r->fmt, NULL)) < 0) {
        msg(on_msg, "ffio: no stream info in '%s': %s", path, err2str(ret));
        FrameReader_close(r);
        return NULL;
    }
    r->vidx = av_find_best_stream(r->fmt, AVMEDIA_TYPE_VIDEO, -1, -1, NULL, 0);
    r->aidx = av_find_best_stream(r->fmt, AVMEDIA_TYPE_AUDIO, -1, -1, NULL, 0);
    if (r->vidx < 0) r->vidx = -1;
    if (r->aidx < 0) r->aidx = -1;
    if (r->vidx >= 0 && !(r->vdec = open_decoder(r->fmt->streams[r->vidx], on_msg))) r->vidx = -1;
    if (r->aidx >= 0 && !(r->adec = open_decoder(r->fmt->streams[r->aidx], on_msg))) r->aidx = -1;
    if (r->vidx < 0 && r->aidx < 0) {
        msg(on_msg, "ffio: '%s' has no decodable video or audio", path);
        FrameReader_close(r);
        return NULL;
    }
    r->frame = av_frame_alloc();
    r->pkt = av_packet_alloc();
    return r;
}

void FrameReader_set_on_msg(void *p, ffio_msg_cb on_msg) { ((FrameReader *)p)->on_msg = on_msg; }

double FrameReader_get_fps(void *p)
{
    FrameReader *r = p;
    if (r->vidx < 0) return 0;
    AVStream *st = r->fmt->streams[r->vidx];
    AVRational q = st->avg_frame_rate.num && st->avg_frame_rate.den ? st->avg_frame_rate : st->r_frame_rate;
    return q.den ? av_q2d(q) : 0;
}

double FrameReader_get_duration(void *p)
{
    FrameReader *r = p;
    return r->fmt->duration == AV_NOPTS_VALUE ? 0 : r->fmt->duration / (double)AV_TIME_BASE;
}

/* Duration from the packets themselves: last end time minus first time, over the video stream
 * (or the first stream when there is no video). */
double get_video_duration_via_pts(const char *path)
{
    init_once();
    AVFormatContext *fmt = NULL;
    if (!path || avformat_open_input(&fmt, path, NULL, NULL) < 0) return 0;
    avformat_find_stream_info(fmt, NULL);
    int idx = av_find_best_stream(fmt, AVMEDIA_TYPE_VIDEO, -1, -1, NULL, 0);
    if (idx < 0) idx = 0;
    AVPacket *pkt = av_packet_alloc();
    int64_t first = AV_NOPTS_VALUE, last = AV_NOPTS_VALUE;
    while (av_read_frame(fmt, pkt) >= 0) {
        if (pkt->stream_index == idx) {
            int64_t t = pkt->pts != AV_NOPTS_VALUE ? pkt->pts : pkt->dts;
            if (t != AV_NOPTS_VALUE) {
                if (first == AV_NOPTS_VALUE || t < first) first = t;
                if (last == AV_NOPTS_VALUE || t + pkt->duration > last) last = t + pkt->duration;
            }
        }
        av_packet_unref(pkt);
    }
    double d = first == AV_NOPTS_VALUE ? 0 : (last - first) * av_q2d(fmt->streams[idx]->time_base);
    av_packet_free(&pkt);
    avformat_close_input(&fmt);
    return d;
}

const char *FrameReader_get_video_codec(void *p)
{
    FrameReader *r = p;
    return r->vidx < 0 ? "" : avcodec_get_name(r->fmt->streams[r->vidx]->codecpar->codec_id);
}

const char *FrameReader_get_audio_codec(void *p)
{
    FrameReader *r = p;
    return r->aidx < 0 ? "" : avcodec_get_name(r->fmt->streams[r->aidx]->codecpar->codec_id);
}

int FrameReader_get_video_height(void *p) { FrameReader *r = p; return r->vidx < 0 ? 0 : r->fmt->streams[r->vidx]->codecpar->height; }
int FrameReader_get_video_width(void *p)  { FrameReader *r = p; return r->vidx < 0 ? 0 : r->fmt->streams[r->vidx]->codecpar->width; }

double FrameReader_get_video_start_time(void *p)
{
    FrameReader *r = p;
    if (r->vidx >= 0) {
        AVStream *st = r->fmt->streams[r->vidx];
        if (st->start_time != AV_NOPTS_VALUE) return st->start_time * av_q2d(st->time_base);
    }
    return r->fmt->start_time == AV_NOPTS_VALUE ? 0 : r->fmt->start_time / (double)AV_TIME_BASE;
}

int FrameReader_is_sound_available(void *p) { return ((FrameReader *)p)->aidx >= 0; }

/* 1 = success, -1 = FFmpeg failed the seek, 0 = the source does not support seeking. */
int FrameReader_seek(void *p, double t)
{
    FrameReader *r = p;
    int64_t ts = (int64_t)(t * AV_TIME_BASE);
    int ret = avformat_seek_file(r->fmt, -1, INT64_MIN, ts, ts, 0);
    if (ret < 0) ret = av_seek_frame(r->fmt, -1, ts, AVSEEK_FLAG_BACKWARD);
    if (ret < 0) {
        msg(r->on_msg, "ffio: seek to %.3f failed: %s", t, err2str(ret));
        return ret == AVERROR(ENOSYS) || ret == AVERROR(EPERM) ? 0 : -1;
    }
    if (r->vdec) avcodec_flush_buffers(r->vdec);
    if (r->adec) avcodec_flush_buffers(r->adec);
    r->skip_until = t;
    r->seek_gen++;
    return 1;
}

void FrameReader_set_loop_t_lwr(void *p, double t) { ((FrameReader *)p)->loop_lwr = t; }
double FrameReader_get_loop_t_lwr(void *p) { return ((FrameReader *)p)->loop_lwr; }
void FrameReader_set_loop_t_upr(void *p, double t) { ((FrameReader *)p)->loop_upr = t; }
double FrameReader_get_loop_t_upr(void *p) { return ((FrameReader *)p)->loop_upr; }

void Framereader_exit_loop(void *p) { ((FrameReader *)p)->exit_flag = 1; }

static double frame_time(FrameReader *r, int idx, AVFrame *f)
{
    int64_t t = f->best_effort_timestamp != AV_NOPTS_VALUE ? f->best_effort_timestamp : f->pts;
    return t == AV_NOPTS_VALUE ? 0 : t * av_q2d(r->fmt->streams[idx]->time_base);
}

/* Delivers one decoded frame. Returns 1 when the upper loop bound is reached. */
static int deliver(FrameReader *r, int is_video, AVFrame *f, int out_h, int out_w, enum AVPixelFormat out_fmt,
                   ffio_acquire_buf_cb acquire, ffio_data_cb on_video, ffio_data_cb on_audio, int *delivered)
{
    double t = frame_time(r, is_video ? r->vidx : r->aidx, f);
    /* the video stream decides when the upper bound is reached; audio past it is dropped */
    if (r->loop_upr > 0 && r->loop_upr > r->loop_lwr && t >= r->loop_upr)
        return is_video || r->vidx < 0;
    if (is_video) {
        double half = FrameReader_get_fps(r) > 0 ? 0.5 / FrameReader_get_fps(r) : 0;
        if (t < r->skip_until - half) return 0;
        r->skip_until = -INFINITY;
        if (!on_video) return 0;
        int w = out_w > 0 ? out_w : f->width, h = out_h > 0 ? out_h : f->height;
        r->sws = sws_getCachedContext(r->sws, f->width, f->height, f->format, w, h, out_fmt, SWS_BILINEAR, NULL, NULL, NULL);
        if (!r->sws) { msg(r->on_msg, "ffio: cannot scale to %dx%d", w, h); return 0; }
        int size = av_image_get_buffer_size(out_fmt, w, h, 1);
        uint8_t *dst[4]; int dst_ls[4];
        void *buf = NULL;
        if (acquire) {
            acquire(&buf, (intptr_t)av_image_get_linesize(out_fmt, w, 0));
        }
        if (!buf) {
            if (size > r->vbuf_size) { av_free(r->vbuf); r->vbuf = av_malloc(size); r->vbuf_size = size; }
            buf = r->vbuf;
        }
        av_image_fill_arrays(dst, dst_ls, buf, out_fmt, w, h, 1);
        sws_scale(r->sws, (const uint8_t *const *)f->data, f->linesize, 0, f->height, dst, dst_ls);
        (*delivered)++;
        on_video(buf, (size_t)size, t);
    } else {
        double end = t + (f->sample_rate ? (double)f->nb_samples / f->sample_rate : 0);
        if (end < r->skip_until) return 0;
        if (!on_audio) return 0;
        if (!r->swr) {
            AVChannelLayout out_layout = AV_CHANNEL_LAYOUT_STEREO;
            AVChannelLayout in_layout;
            if (f->ch_layout.nb_channels) av_channel_layout_copy(&in_layout, &f->ch_layout);
            else av_channel_layout_default(&in_layout, 1);
            if (swr_alloc_set_opts2(&r->swr, &out_layout, FFIO_SAMPLE_FMT, FFIO_SAMPLE_RATE,
                                    &in_layout, f->format, f->sample_rate, 0, NULL) < 0 || swr_init(r->swr) < 0) {
                msg(r->on_msg, "ffio: cannot convert audio");
                swr_free(&r->swr);
                av_channel_layout_uninit(&in_layout);
                return 0;
            }
            av_channel_layout_uninit(&in_layout);
        }
        int max = swr_get_out_samples(r->swr, f->nb_samples);
        int need = max * FFIO_CHANNELS * 2;
        if (need > r->abuf_size) { av_free(r->abuf); r->abuf = av_malloc(need); r->abuf_size = need; }
        uint8_t *out[1] = { r->abuf };
        int n = swr_convert(r->swr, out, max, (const uint8_t **)f->extended_data, f->nb_samples);
        if (n > 0) on_audio(r->abuf, (size_t)n * FFIO_CHANNELS * 2, t);
    }
    return 0;
}

/* Receives and delivers every frame a decoder has ready. Returns 1 when the loop must wrap
 * (upper bound reached), -1 when it must stop or restart reading (exit or seek from a callback). */
static int drain(FrameReader *r, AVCodecContext *dec, int is_video, int out_h, int out_w, enum AVPixelFormat out_fmt,
                 ffio_acquire_buf_cb acquire, ffio_data_cb on_video, ffio_data_cb on_audio, int *delivered)
{
    int gen = r->seek_gen;
    while (avcodec_receive_frame(dec, r->frame) >= 0) {
        int wrap = deliver(r, is_video, r->frame, out_h, out_w, out_fmt, acquire, on_video, on_audio, delivered);
        av_frame_unref(r->frame);
        if (wrap) return 1;
        if (r->exit_flag || gen != r->seek_gen) return -1;
    }
    return 0;
}

/* Decodes until Framereader_exit_loop. Before each packet it calls on_before_iter (which may
 * block, seek, move the loop bounds or exit). At the upper loop bound or the end of the file it
 * goes back to the lower bound and carries on; it returns by itself only when the source cannot
 * be read again (live source ended, seek refused, or nothing decodable left). */
void FrameReader_start_loop(void *p, int out_height, int out_width, const char *pixfmt_out,
                            ffio_before_iter_cb on_before_iter, ffio_acquire_buf_cb acquire,
                            ffio_data_cb on_video, ffio_data_cb on_audio)
{
    FrameReader *r = p;
    enum AVPixelFormat out_fmt = av_get_pix_fmt(pixfmt_out ? pixfmt_out : "bgra");
    if (out_fmt == AV_PIX_FMT_NONE) {
        msg(r->on_msg, "ffio: unknown pixel format '%s'", pixfmt_out);
        return;
    }
    r->exit_flag = 0;
    int delivered = 0, empty_wraps = 0;
    while (!r->exit_flag) {
        if (on_before_iter) on_before_iter();
        if (r->exit_flag) break;
        int gen = r->seek_gen;
        int ret = av_read_frame(r->fmt, r->pkt);
        int wrap = 0;
        if (ret == AVERROR(EAGAIN)) continue;
        if (ret < 0) {
            /* end of input: flush what the decoders still hold */
            if (r->vdec) { avcodec_send_packet(r->vdec, NULL); wrap = drain(r, r->vdec, 1, out_height, out_width, out_fmt, acquire, on_video, on_audio, &delivered); }
            if (wrap == 0 && r->adec) { avcodec_send_packet(r->adec, NULL); wrap = drain(r, r->adec, 0, out_height, out_width, out_fmt, acquire, on_video, on_audio, &delivered); }
            if (wrap < 0) continue;
            if (ret != AVERROR_EOF) msg(r->on_msg, "ffio: read error: %s", err2str(ret));
            wrap = 1;
        } else {
            if (r->pkt->stream_index == r->vidx && avcodec_send_packet(r->vdec, r->pkt) >= 0)
                wrap = drain(r, r->vdec, 1, out_height, out_width, out_fmt, acquire, on_video, on_audio, &delivered);
            else if (r->pkt->stream_index == r->aidx && avcodec_send_packet(r->adec, r->pkt) >= 0)
                wrap = drain(r, r->adec, 0, out_height, out_width, out_fmt, acquire, on_video, on_audio, &delivered);
            av_packet_unref(r->pkt);
        }
        if (wrap <= 0 || r->exit_flag || gen != r->seek_gen) continue;
        /* wrap to the lower bound; after two wraps without a delivered frame go to the start,
         * after three stop */
        empty_wraps = delivered ? 0 : empty_wraps + 1;
        delivered = 0;
        if (empty_wraps >= 3) break;
        double to = empty_wraps == 2 ? FrameReader_get_video_start_time(r) : r->loop_lwr;
        if (FrameReader_seek(r, to) != 1) break;
    }
}

void FrameReader_close(void *p)
{
    FrameReader *r = p;
    if (!r) return;
    avcodec_free_context(&r->vdec);
    avcodec_free_context(&r->adec);
    avformat_close_input(&r->fmt);
    sws_freeContext(r->sws);
    swr_free(&r->swr);
    av_frame_free(&r->frame);
    av_packet_free(&r->pkt);
    av_free(r->vbuf);
    av_free(r->abuf);
    free(r);
}

/* ------------------------------------------------------------------ FrameWriter */

typedef struct FrameWriter {
    AVFormatContext *fmt;
    AVCodecContext *venc, *aenc;
    AVStream *vst, *ast;
    struct SwsContext *sws;
    SwrContext *swr;
    AVAudioFifo *fifo;
    AVFrame *vframe, *aframe;
    AVPacket *pkt;
    enum AVPixelFormat inp_fmt;
    int width, height;
    int64_t last_vpts, vpts_offset, next_apts;
    ffio_msg_cb on_msg;
} FrameWriter;

void FrameWriter_close(void *p);

static int write_packets(FrameWriter *w, AVCodecContext *enc, AVStream *st)
{
    int ret;
    while ((ret = avcodec_receive_packet(enc, w->pkt)) >= 0) {
        /* a video packet lasts one frame, so the file's duration counts the last frame too */
        if (!w->pkt->duration && enc == w->venc)
            w->pkt->duration = av_rescale_q(1, av_inv_q(enc->framerate), enc->time_base);
        av_packet_rescale_ts(w->pkt, enc->time_base, st->time_base);
        w->pkt->stream_index = st->index;
        if ((ret = av_interleaved_write_frame(w->fmt, w->pkt)) < 0) {
            msg(w->on_msg, "ffio: write failed: %s", err2str(ret));
            return ret;
        }
    }
    return ret == AVERROR(EAGAIN) || ret == AVERROR_EOF ? 0 : ret;
}

void *FrameWriter_open(const char *output, int width, int height, double fps, const char *vcodec,
                       const char *optdict, const char *inp_pixfmt, int video_bitrate, int gop_size,
                       int has_audio, ffio_msg_cb on_msg)
{
    init_once();
    if (!output || width <= 0 || height <= 0) return NULL;
    FrameWriter *w = calloc(1, sizeof *w);
    w->on_msg = on_msg;
    w->width = width;
    w->height = height;
    w->last_vpts = INT64_MIN;
    w->next_apts = AV_NOPTS_VALUE;
    w->inp_fmt = av_get_pix_fmt(inp_pixfmt ? inp_pixfmt : "bgra");
    char *container = NULL;
    AVDictionary *opts = parse_optdict(optdict, &container);
    int ret;
    if (w->inp_fmt == AV_PIX_FMT_NONE) { msg(on_msg, "ffio: unknown pixel format '%s'", inp_pixfmt); goto fail; }
    if ((ret = avformat_alloc_output_context2(&w->fmt, NULL, container, output)) < 0) {
        msg(on_msg, "ffio: no container for '%s': %s", output, err2str(ret));
        goto fail;
    }

    const AVCodec *vc = avcodec_find_encoder_by_name(vcodec ? vcodec : "mpeg4");
    if (!vc) {
        const AVCodecDescriptor *d = avcodec_descriptor_get_by_name(vcodec ? vcodec : "mpeg4");
        if (d) vc = avcodec_find_encoder(d->id);
    }
    if (!vc) { msg(on_msg, "ffio: no video encoder '%s'", vcodec); goto fail; }
    w->venc = avcodec_alloc_context3(vc);
    w->venc->width = width;
    w->venc->height = height;
    w->venc->time_base = (AVRational){1, 1000};
    w->venc->framerate = av_d2q(fps > 0 ? fps : 25, 100000);
    w->venc->bit_rate = video_bitrate > 0 ? video_bitrate : 6000000;
    w->venc->gop_size = gop_size > 0 ? gop_size : 12;
    w->venc->max_b_frames = 0;
    w->venc->pix_fmt = AV_PIX_FMT_YUV420P;
    if (vc->pix_fmts) {
        w->venc->pix_fmt = vc->pix_fmts[0];
        for (const enum AVPixelFormat *f = vc->pix_fmts; *f != AV_PIX_FMT_NONE; f++)
            if (*f == AV_PIX_FMT_YUV420P) w->venc->pix_fmt = *f;
    }
    if (w->fmt->oformat->flags & AVFMT_GLOBALHEADER) w->venc->flags |= AV_CODEC_FLAG_GLOBAL_HEADER;
    if ((ret = avcodec_open2(w->venc, vc, NULL)) < 0) { msg(on_msg, "ffio: cannot open encoder %s: %s", vc->name, err2str(ret)); goto fail; }
    w->vst = avformat_new_stream(w->fmt, NULL);
    w->vst->time_base = w->venc->time_base;
    avcodec_parameters_from_context(w->vst->codecpar, w->venc);
    w->sws = sws_getContext(width, height, w->inp_fmt, width, height, w->venc->pix_fmt, SWS_BILINEAR, NULL, NULL, NULL);
    w->vframe = av_frame_alloc();
    w->vframe->format = w->venc->pix_fmt;
    w->vframe->width = width;
    w->vframe->height = height;
    av_frame_get_buffer(w->vframe, 0);

    if (has_audio) {
        enum AVCodecID aid = w->fmt->oformat->audio_codec;
        const AVCodec *ac = aid != AV_CODEC_ID_NONE ? avcodec_find_encoder(aid) : NULL;
        if (!ac) ac = avcodec_find_encoder(AV_CODEC_ID_AAC);
        if (!ac) { msg(on_msg, "ffio: no audio encoder"); goto fail; }
        w->aenc = avcodec_alloc_context3(ac);
        w->aenc->sample_fmt = ac->sample_fmts ? ac->sample_fmts[0] : FFIO_SAMPLE_FMT;
        w->aenc->sample_rate = FFIO_SAMPLE_RATE;
        if (ac->supported_samplerates) {
            w->aenc->sample_rate = ac->supported_samplerates[0];
            for (const int *s = ac->supported_samplerates; *s; s++)
                if (*s == FFIO_SAMPLE_RATE) w->aenc->sample_rate = *s;
        }
        AVChannelLayout stereo = AV_CHANNEL_LAYOUT_STEREO;
        av_channel_layout_copy(&w->aenc->ch_layout, &stereo);
        w->aenc->bit_rate = 128000;
        w->aenc->time_base = (AVRational){1, w->aenc->sample_rate};
        if (w->fmt->oformat->flags & AVFMT_GLOBALHEADER) w->aenc->flags |= AV_CODEC_FLAG_GLOBAL_HEADER;
        if ((ret = avcodec_open2(w->aenc, ac, NULL)) < 0) { msg(on_msg, "ffio: cannot open encoder %s: %s", ac->name, err2str(ret)); goto fail; }
        w->ast = avformat_new_stream(w->fmt, NULL);
        w->ast->time_base = w->aenc->time_base;
        avcodec_parameters_from_context(w->ast->codecpar, w->aenc);
        if (swr_alloc_set_opts2(&w->swr, &w->aenc->ch_layout, w->aenc->sample_fmt, w->aenc->sample_rate,
                                &stereo, FFIO_SAMPLE_FMT, FFIO_SAMPLE_RATE, 0, NULL) < 0 || swr_init(w->swr) < 0) {
            msg(on_msg, "ffio: cannot convert audio for %s", ac->name);
            goto fail;
        }
        w->fifo = av_audio_fifo_alloc(w->aenc->sample_fmt, FFIO_CHANNELS, 4096);
        w->aframe = av_frame_alloc();
    }
    w->pkt = av_packet_alloc();

    if (!(w->fmt->oformat->flags & AVFMT_NOFILE) &&
        (ret = avio_open2(&w->fmt->pb, output, AVIO_FLAG_WRITE, NULL, &opts)) < 0) {
        msg(on_msg, "ffio: cannot open '%s': %s", output, err2str(ret));
        goto fail;
    }
    if ((ret = avformat_write_header(w->fmt, &opts)) < 0) {
        msg(on_msg, "ffio: cannot write header of '%s': %s", output, err2str(ret));
        goto fail;
    }
    av_dict_free(&opts);
    free(container);
    return w;
fail:
    av_dict_free(&opts);
    free(container);
    if (w->fmt && w->fmt->pb && !(w->fmt->oformat->flags & AVFMT_NOFILE)) avio_closep(&w->fmt->pb);
    avformat_free_context(w->fmt);
    w->fmt = NULL;
    FrameWriter_close(w);
    return NULL;
}

/* Takes a packed frame in the input pixel format at the writer's size. When the timestamps jump
 * (the source looped or was seeked while recording), the video goes on one frame after the
 * previous one, so it stays continuous like the audio track. */
int FrameWriter_encode_video(void *p, const void *frame, double pts_sec)
{
    FrameWriter *w = p;
    if (!frame) return AVERROR(EINVAL);
    int ret = av_frame_make_writable(w->vframe);
    if (ret < 0) return ret;
    uint8_t *src[4]; int src_ls[4];
    av_image_fill_arrays(src, src_ls, frame, w->inp_fmt, w->width, w->height, 1);
    sws_scale(w->sws, (const uint8_t *const *)src, src_ls, 0, w->height, w->vframe->data, w->vframe->linesize);
    int64_t pts = llround(pts_sec * 1000) + w->vpts_offset;
    if (w->last_vpts != INT64_MIN && (pts <= w->last_vpts || pts > w->last_vpts + 1000)) {
        int64_t next = w->last_vpts + FFMAX(1, llround(1000 / av_q2d(w->venc->framerate)));
        w->vpts_offset += next - pts;
        pts = next;
    }
    w->last_vpts = pts;
    w->vframe->pts = pts;
    if ((ret = avcodec_send_frame(w->venc, w->vframe)) < 0) {
        msg(w->on_msg, "ffio: video encode failed: %s", err2str(ret));
        return ret;
    }
    return write_packets(w, w->venc, w->vst);
}

/* Sends whole encoder frames from the fifo (and, when flushing, the remainder). */
static int encode_fifo(FrameWriter *w, int flush)
{
    int fs = w->aenc->frame_size > 0 ? w->aenc->frame_size : 1024;
    int ret = 0;
    while (av_audio_fifo_size(w->fifo) >= fs || (flush && av_audio_fifo_size(w->fifo) > 0)) {
        int n = FFMIN(fs, av_audio_fifo_size(w->fifo));
        AVFrame *f = w->aframe;
        av_frame_unref(f);
        f->nb_samples = n;
        f->format = w->aenc->sample_fmt;
        f->sample_rate = w->aenc->sample_rate;
        av_channel_layout_copy(&f->ch_layout, &w->aenc->ch_layout);
        if ((ret = av_frame_get_buffer(f, 0)) < 0) return ret;
        av_audio_fifo_read(w->fifo, (void **)f->extended_data, n);
        f->pts = w->next_apts;
        w->next_apts += f->nb_samples;
        if ((ret = avcodec_send_frame(w->aenc, f)) < 0) {
            msg(w->on_msg, "ffio: audio encode failed: %s", err2str(ret));
            return ret;
        }
        if ((ret = write_packets(w, w->aenc, w->ast)) < 0) return ret;
    }
    return ret;
}

/* Takes interleaved S16 48 kHz stereo bytes (what FrameReader's audio callback delivers). The
 * audio track runs on without gaps from the first timestamp. */
int FrameWriter_encode_audio(void *p, const void *audio, size_t size, double pts_sec)
{
    FrameWriter *w = p;
    if (!w->aenc) return AVERROR(EINVAL);
    if (!audio) return AVERROR(EINVAL);
    if (w->next_apts == AV_NOPTS_VALUE) w->next_apts = llround(pts_sec * w->aenc->sample_rate);
    int in_samples = (int)(size / (FFIO_CHANNELS * 2));
    int max = swr_get_out_samples(w->swr, in_samples);
    uint8_t **out = NULL;
    int ret = av_samples_alloc_array_and_samples(&out, NULL, FFIO_CHANNELS, max, w->aenc->sample_fmt, 0);
    if (ret < 0) return ret;
    const uint8_t *in[1] = { audio };
    int n = swr_convert(w->swr, out, max, in, in_samples);
    if (n > 0) av_audio_fifo_write(w->fifo, (void **)out, n);
    av_freep(&out[0]);
    av_freep(&out);
    return n < 0 ? n : encode_fifo(w, 0);
}

void FrameWriter_close(void *p)
{
    FrameWriter *w = p;
    if (!w) return;
    if (w->fmt) {
        if (w->aenc && w->next_apts != AV_NOPTS_VALUE) {
            encode_fifo(w, 1);
            avcodec_send_frame(w->aenc, NULL);
            write_packets(w, w->aenc, w->ast);
        }
        avcodec_send_frame(w->venc, NULL);
        write_packets(w, w->venc, w->vst);
        av_write_trailer(w->fmt);
        if (!(w->fmt->oformat->flags & AVFMT_NOFILE)) avio_closep(&w->fmt->pb);
        avformat_free_context(w->fmt);
    }
    avcodec_free_context(&w->venc);
    avcodec_free_context(&w->aenc);
    sws_freeContext(w->sws);
    swr_free(&w->swr);
    if (w->fifo) av_audio_fifo_free(w->fifo);
    av_frame_free(&w->vframe);
    av_frame_free(&w->aframe);
    av_packet_free(&w->pkt);
    free(w);
}

/* ------------------------------------------------------------------ ImageConverter */

typedef struct ImageConverter {
    struct SwsContext *sws;
    int src_h;
} ImageConverter;

void *ImageConverterContext_create(int src_w, int src_h, const char *src_fmt, int dst_w, int dst_h,
                                   const char *dst_fmt, int algorithm)
{
    static const int flags[] = { SWS_FAST_BILINEAR, SWS_BILINEAR, SWS_BICUBIC, SWS_LANCZOS, SWS_POINT };
    enum AVPixelFormat sf = av_get_pix_fmt(src_fmt ? src_fmt : ""), df = av_get_pix_fmt(dst_fmt ? dst_fmt : "");
    if (sf == AV_PIX_FMT_NONE || df == AV_PIX_FMT_NONE || algorithm < 0 || algorithm > 4) return NULL;
    struct SwsContext *sws = sws_getContext(src_w, src_h, sf, dst_w, dst_h, df, flags[algorithm], NULL, NULL, NULL);
    if (!sws) return NULL;
    ImageConverter *c = calloc(1, sizeof *c);
    c->sws = sws;
    c->src_h = src_h;
    return c;
}

int ImageConverter_convert(void *p, const uint8_t *const src[4], const int src_linesize[4],
                           uint8_t *const dst[4], const int dst_linesize[4])
{
    ImageConverter *c = p;
    if (!c) return AVERROR(EINVAL);
    return sws_scale(c->sws, src, src_linesize, 0, c->src_h, dst, dst_linesize);
}

void ImageConverterContext_destroy(void *p)
{
    ImageConverter *c = p;
    if (!c) return;
    sws_freeContext(c->sws);
    free(c);
}

int ImageConverter_calc_buffer_size(int w, int h, const char *pixfmt, int align)
{
    enum AVPixelFormat f = av_get_pix_fmt(pixfmt ? pixfmt : "");
    if (f == AV_PIX_FMT_NONE) return AVERROR(EINVAL);
    return av_image_get_buffer_size(f, w, h, align);
}
