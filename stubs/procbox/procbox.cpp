// Stand-in for the native "procbox" library that ObjectTrack.cs (TrackerCSRT, TrackerCSRT_with_Det)
// imports: the three CSRT_* entry points over OpenCV's CSRT tracker (Debian libopencv-contrib-dev).
// Boxes cross the boundary normalized to 0..1 as (x, y, w, h); pixels are 8-bit, nchannels per
// pixel (1, 3 or 4, RGB order), rows rowstride bytes apart.
#include <opencv2/core.hpp>
#include <opencv2/imgproc.hpp>
#include <opencv2/tracking.hpp>
#include <algorithm>
#include <cstdint>

namespace {

struct Handle { cv::Ptr<cv::TrackerCSRT> tracker; };

// The tracker works on 3-channel BGR frames; the caller's buffer is wrapped, then converted.
bool ToBgr(void* pixels, int width, int height, int nchannels, int rowstride, cv::Mat& bgr)
{
    if (pixels == nullptr || width <= 0 || height <= 0) return false;
    cv::Mat src(height, width, CV_8UC(nchannels), pixels, (size_t)rowstride);
    switch (nchannels)
    {
        case 1: cv::cvtColor(src, bgr, cv::COLOR_GRAY2BGR); return true;
        case 3: cv::cvtColor(src, bgr, cv::COLOR_RGB2BGR); return true;
        case 4: cv::cvtColor(src, bgr, cv::COLOR_RGBA2BGR); return true;
        default: return false;
    }
}

}

extern "C" {

// Returns a tracker handle, or 0 when the frame or the box is unusable.
uintptr_t CSRT_init(void* pixels, int width, int height, int nchannels, int rowstride,
                    float box_x, float box_y, float box_w, float box_h)
{
    try
    {
        cv::Mat bgr;
        if (!ToBgr(pixels, width, height, nchannels, rowstride, bgr)) return 0;
        cv::Rect box((int)(box_x * width), (int)(box_y * height),
                     std::max(1, (int)(box_w * width)), std::max(1, (int)(box_h * height)));
        box &= cv::Rect(0, 0, width, height);
        if (box.area() <= 0) return 0;
        auto* h = new Handle{ cv::TrackerCSRT::create() };
        h->tracker->init(bgr, box);
        return (uintptr_t)h;
    }
    catch (...) { return 0; }
}

// Tracks into the next frame; returns 1 with the normalized box, or 0 when the target is lost.
int CSRT_update(uintptr_t p, void* pixels, int width, int height, int nchannels, int rowstride,
                float* x, float* y, float* w, float* h)
{
    try
    {
        if (p == 0) return 0;
        cv::Mat bgr;
        if (!ToBgr(pixels, width, height, nchannels, rowstride, bgr)) return 0;
        cv::Rect box;
        if (!((Handle*)p)->tracker->update(bgr, box)) return 0;
        *x = (float)box.x / width;
        *y = (float)box.y / height;
        *w = (float)box.width / width;
        *h = (float)box.height / height;
        return 1;
    }
    catch (...) { return 0; }
}

void CSRT_delete(uintptr_t p)
{
    delete (Handle*)p;
}

}
