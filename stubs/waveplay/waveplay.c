/* Stand-in for the maker's native "waveplay" audio output library, which can't be had: the
 * exports 007's Nornevia/WavePlay.cs imports. Audio output is a device, so this plays nothing:
 * it accepts what is queued (interleaved S16 48 kHz stereo, as ffio delivers it) and drops it.
 * waveplay_init always succeeds. Built by stubs/Makefile into waveplay.so. */
#include <stdint.h>
#include <stdlib.h>

typedef struct WavePlay {
    int paused;
    long long queued_bytes;
} WavePlay;

int waveplay_init(void) { return 1; }
void waveplay_deinit(void) {}
void *waveplay_new(void) { WavePlay *w = calloc(1, sizeof *w); if (w) w->paused = 1; return w; }
void waveplay_delete(void *dev) { free(dev); }
void waveplay_queue(void *dev, const void *buffer, int nbytes, int volume)
{
    (void)buffer; (void)volume;
    if (dev && nbytes > 0) ((WavePlay *)dev)->queued_bytes += nbytes;
}
void waveplay_play(void *dev) { if (dev) ((WavePlay *)dev)->paused = 0; }
void waveplay_pause(void *dev) { if (dev) ((WavePlay *)dev)->paused = 1; }
void waveplay_flush(void *dev) { if (dev) ((WavePlay *)dev)->queued_bytes = 0; }
void waveplay_play_from_stream(uint8_t *stream, int volume) { (void)stream; (void)volume; }
