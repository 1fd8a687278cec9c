/*
 * Tracks one object through a video with a native CSRT tracker from the procbox library, then
 * smooths the resulting path of boxes. TrackProducer creates a tracker of type T and reads frames
 * through a caller-supplied callback into one reused pixel buffer. It seeds the tracker from the
 * first frame and the starting box, then calls Update on each later frame until a read fails, the
 * tracker returns no box, or Stop is called. Boxes are (x, y, w, h) as fractions of frame width
 * and height. TrackerCSRT_with_Det also runs an object detector around the tracked box on each
 * frame and may re-seed the tracker from a matching detection.
 */
using System;
using System.Collections.Generic;

namespace Once.VideoAnalyser.AI
{
    /// <summary>
    /// Wraps one native CSRT tracker handle; Initialize must succeed before Update returns boxes.
    /// </summary>
    public class TrackerCSRT : ITracker
    {
        /// <summary>
        /// CSRT_init returns a handle, or zero on failure; CSRT_update returns 0 on failure and
        /// otherwise writes the new box through the four pointers; CSRT_delete frees the handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("procbox", EntryPoint = "CSRT_init", SetLastError = true)]
        private unsafe static extern UIntPtr CSRT_init(void* pixels, int width, int height, int nchannels, int rowstride, float box_x, float box_y, float box_w, float box_h);
        [System.Runtime.InteropServices.DllImport("procbox", EntryPoint = "CSRT_update", SetLastError = true)]
        private unsafe static extern int CSRT_update(UIntPtr p, void* pixels, int width, int height, int nchannels, int rowstride, float* x, float* y, float* w, float* h);
        [System.Runtime.InteropServices.DllImport("procbox", EntryPoint = "CSRT_delete", SetLastError = true)]        
        private static extern void CSRT_delete(UIntPtr p);

        /// <summary>
        /// Zero means no live native tracker, so Update returns null and Destroy does nothing.
        /// </summary>
        UIntPtr ptr = UIntPtr.Zero;

        public TrackerCSRT() { }

        public unsafe bool Initialize(nint pixels, int width, int height, int nchannels, int rowstride, (float, float, float, float) box)
        {
            // Rejects boxes with a width or height of 0.0005 of the frame or less, and boxes whose
            // top-left corner sits at the right or bottom edge.
            if (box.Item3 <= 0.0005 || box.Item4 <= 0.0005)
                return false;

            if (box.Item1 >= 0.9995f || box.Item2 >= 0.9995f)
                return false;

            // The clamps keep the box inside the frame: (0.9, 0.2, 0.3, 0.1) becomes width
            // clamp(0.3, 0.0005, 0.1) = 0.1, so the right edge stays at 1.
            float cx = Math.Clamp(box.Item1, 0, 1);
            float cy = Math.Clamp(box.Item2, 0, 1);
            float cw = Math.Clamp(box.Item3, 0.0005f, 1 - cx);
            float ch = Math.Clamp(box.Item4, 0.0005f, 1 - cy);

            this.ptr = CSRT_init(pixels.ToPointer(), width, height, nchannels, rowstride, cx, cy, cw, ch);
            return ptr == UIntPtr.Zero ? false : true;
        }
        public unsafe (float, float, float, float)? Update(nint pixels, int width, int height, int nchannels, int rowstride)
        {            
            if (ptr == UIntPtr.Zero)
                return null;
            // The native call writes x, y, w and h into these four elements, which are pinned
            // while it runs.
            var b = new float[4];
            fixed (float* px = &b[0], py = &b[1], pw = &b[2], ph = &b[3])
            {
                if (CSRT_update(ptr, pixels.ToPointer(), width, height, nchannels, rowstride, px, py, pw, ph) == 0)
                    return null;
            }
            return (b[0], b[1], b[2], b[3]);
        }

        /// <summary>
        /// Resetting ptr to zero means a later call, including the one from the finalizer, returns
        /// at once instead of freeing the handle twice.
        /// </summary>
        public void Destroy()
        {
            if (ptr == UIntPtr.Zero)
                return;
            CSRT_delete(ptr);
            this.ptr = UIntPtr.Zero;
        }

        /// <summary>
        /// Frees the native tracker when the object is collected if Destroy was never called.
        /// </summary>
        ~TrackerCSRT()
        {
            this.Destroy();
        }
    }


    /// <summary>
    /// CSRT tracker that checks each tracked box against object detections inside a crop around it
    /// and snaps to a detection when the two overlap only partly.
    /// </summary>
    public class TrackerCSRT_with_Det : ITracker
    {
        [System.Runtime.InteropServices.DllImport("procbox", EntryPoint = "CSRT_init", SetLastError = true)]
        private unsafe static extern UIntPtr CSRT_init(void* pixels, int width, int height, int nchannels, int rowstride, float box_x, float box_y, float box_w, float box_h);
        [System.Runtime.InteropServices.DllImport("procbox", EntryPoint = "CSRT_update", SetLastError = true)]
        private unsafe static extern int CSRT_update(UIntPtr p, void* pixels, int width, int height, int nchannels, int rowstride, float* x, float* y, float* w, float* h);
        [System.Runtime.InteropServices.DllImport("procbox", EntryPoint = "CSRT_delete", SetLastError = true)]
        private static extern void CSRT_delete(UIntPtr p);

        UIntPtr ptr = UIntPtr.Zero;

        ObjectDetector det;

        public TrackerCSRT_with_Det()
        {
            // Each instance builds its own detector from the relative model path "play.onnx".
            this.det = new ObjectDetector("play.onnx");
        }

        public unsafe bool Initialize(nint pixels, int width, int height, int nchannels, int rowstride, (float, float, float, float) box)
        {
            // Only the size is checked here; the box is passed to the native tracker without the
            // clamping TrackerCSRT applies.
            if (box.Item3 <= 0.0005 || box.Item4 <= 0.0005)
                return false;
            this.ptr = CSRT_init(pixels.ToPointer(), width, height, nchannels, rowstride, box.Item1, box.Item2, box.Item3, box.Item4);
            return ptr == UIntPtr.Zero ? false : true;
        }

        /// <summary>
        /// Optional static hook shared by all instances. It is called after each successful update
        /// with the frame, the tracked box as pixel corners (x1, y1, x2, y2), and the full-frame
        /// detections.
        /// </summary>
        public static Action<IntPtr, int, int, int, int, (int, int, int, int), List<(int, int, int, int)>> RenderBoxes;

        public unsafe (float, float, float, float)? Update(nint pixels, int width, int height, int nchannels, int rowstride)
        {
            if (ptr == UIntPtr.Zero)
                return null;

            var res = new float[4];
            var ppixels = pixels.ToPointer();
            fixed (float* px = &res[0], py = &res[1], pw = &res[2], ph = &res[3])
            {
                if (CSRT_update(ptr, ppixels, width, height, nchannels, rowstride, px, py, pw, ph) == 0)
                    return null;
            }

            // Detection runs on a crop of up to 512x512 centred on the tracked box; boxes come back in
            // full-frame pixel corners.
            var detectedBoxes = Detect((byte*)ppixels, height, width, rowstride, (res[0], res[1], res[2], res[3]));        

            // Fraction-to-corner conversion: a box of (0.25, 0.5, 0.1, 0.2) on a 1920x1080 frame
            // becomes (480, 540, 672, 756).
            if (RenderBoxes != null)
                RenderBoxes(pixels, width, height, nchannels, rowstride, ((int)(res[0] * width), (int)(res[1] * height), (int)((res[0] + res[2]) * width), (int)((res[1] + res[3]) * height)), detectedBoxes);

            (float IoU, float x1, float y1, float x2, float y2) = GetClosestBox(res[0] * width, res[1] * height, (res[0] + res[2]) * width, (res[1] + res[3]) * height, detectedBoxes);

            // The best IoU picks the outcome. Between 0.3 and 0.8, for example 0.5, the tracker is
            // rebuilt on the detection. At 0.8 or above the tracker's own box is kept. At 0.3 or
            // below null is returned, which ends TrackProducer's loop.
            if(0.3 < IoU && IoU < 0.8)
            {
                // The old native tracker is freed before a new one is seeded on the same frame;
                // the detection's pixel corners are turned back into fractional (x, y, w, h).
                CSRT_delete(ptr);
                var nres = (x1 / width, y1 / height, Math.Abs(x2 - x1) / width, Math.Abs(y2 - y1) / height);
                this.ptr = CSRT_init(ppixels, width, height, nchannels, rowstride, nres.Item1, nres.Item2, nres.Item3, nres.Item4);           
                return nres;
            }
            else if (0.3 < IoU)
                return (res[0], res[1], res[2], res[3]);
            else
                return null;
        }

        /// <summary>
        /// Converts the fractional box to pixels and picks a crop of min(512, width) by min(512,
        /// height) centred on it. It runs the detector on that crop and shifts the detections by
        /// the crop offset.
        /// </summary>
        private unsafe List<(int, int, int, int)> Detect(byte* pixels, int height, int width, int rowstride, (float, float, float, float) lastBox)
        {            
            int x0 = (int)(lastBox.Item1 * width);
            int y0 = (int)(lastBox.Item2 * height);
            int w0 = (int)(lastBox.Item3 * width);
            int h0 = (int)(lastBox.Item4 * height);
            int dw = Math.Min(512, width);
            int dh = Math.Min(512, height);

            // For a 1920x1080 frame and a box at x0 = 100, w0 = 50, the centre is 125, so dx = 125
            // - 256 = -131, which is raised to 0.
            int dx = x0 + w0 / 2 - dw / 2;
            int dy = y0 + h0 / 2 - dh / 2;
            if (dx < 0) dx = 0;
            if (dy < 0) dy = 0;
            // The crop is never larger than the frame, so these offsets stay non-negative.
            if (dx + dw > width) dx = width - dw;
            if (dy + dh > height) dy = height - dh;


            // The crop starts at this byte offset and keeps the frame's row stride, so the
            // detector reads it in place without a copy; the offset assumes four bytes per pixel.
            byte* detPixels = pixels + dy * rowstride + dx * 4;

            var detectedBoxes = det.Detect(detPixels, dh, dw, rowstride);

            // Adding dx and dy to both corners moves each detection from crop coordinates to frame
            // coordinates.
            for (int i = 0; i < detectedBoxes.Count; ++i)
            {
                var box = detectedBoxes[i];
                detectedBoxes[i] = (box.Item1 + dx, box.Item2 + dy, box.Item3 + dx, box.Item4 + dy);
            }

            return detectedBoxes;
        }


        /// <summary>
        /// Returns the detection with the highest IoU against the given corners. Only a strictly
        /// greater IoU replaces the current best, so on a tie the earlier detection wins. With no
        /// detections, or none overlapping, it returns all zeros.
        /// </summary>
        private static (float overlap, float x1, float y1, float x2, float y2) GetClosestBox(float x1, float y1, float x2, float y2, List<(int, int, int, int)> boxes)
        {
            float overlap = 0;
            var coords = (0f, 0f, 0f, 0f);
            foreach (var val in boxes)
            {
                var curr = GetIoU(val.Item1, val.Item2, val.Item3, val.Item4, x1, y1, x2, y2);
                if (curr > overlap)
                {
                    overlap = curr;
                    coords.Item1 = val.Item1;
                    coords.Item2 = val.Item2;
                    coords.Item3 = val.Item3;
                    coords.Item4 = val.Item4;
                }
            }
            return (overlap, coords.Item1, coords.Item2, coords.Item3, coords.Item4);
        }

        /// <summary>
        /// Both boxes are corner pairs. For example, (0, 0, 10, 10) and (5, 0, 15, 10) give an
        /// intersection of 50 and a union of 150, so IoU is about 0.333.
        /// </summary>
        private static float GetIoU(float x11, float y11, float x12, float y12, float x21, float y21, float x22, float y22)
        {
            float i = Math.Max(0, Math.Min(x12, x22) - Math.Max(x11, x21)) * Math.Max(0, Math.Min(y12, y22) - Math.Max(y11, y21));            
            float u = (x12 - x11) * (y12 - y11) + (x22 - x21) * (y22 - y21) - i;
            return i / u;
        }

        public void Destroy()
        {
            if (ptr == UIntPtr.Zero)
                return;
            CSRT_delete(ptr);
            this.ptr = UIntPtr.Zero;
        }

        ~TrackerCSRT_with_Det()
        {
            this.Destroy();
        }
    }


    /// <summary>
    /// Drives one tracking run over frames from a callback and produces a time-stamped, smoothed
    /// list of boxes.
    /// </summary>
    public class TrackProducer<T> where T : ITracker, new()
    {
        ITracker tracker;
        /// <summary>
        /// Each entry is (time, x, y, w, h); time comes from the read callback and the box from the
        /// tracker.
        /// </summary>
        List<(double, double, double, double, double)> track;

        /// <summary>
        /// Starts true; Run clears it and sets it again when the run ends.
        /// </summary>
        bool stop = true;

        public event EventHandler<double> OnProgress;
        public event EventHandler<List<(double, double, double, double, double)>> OnFinished;

        /// <summary>
        /// w, h and d give the frame size and channel count. The callback fills the buffer and
        /// returns whether a frame was read, plus its time.
        /// </summary>
        public unsafe void Run(int w, int h, int d, Func<IntPtr, (bool, double)> readPixelsToBuffer, (float, float, float, float) bbox)
        {
            this.stop = false;
            this.track = new();
            this.tracker = new T();

            // The buffer is pinned for the whole run and read as tightly packed rows, so rowstride
            // is w * d.
            fixed (byte* buffer = new byte[w * h * d])
            {
                // The first frame only seeds the tracker; its time is not added to the track.
                var data = readPixelsToBuffer((nint)buffer);

                if (!data.Item1)
                {
                    stop = true;
                }
                else if (!this.tracker.Initialize(
                                pixels: (nint)buffer,
                                width: w,
                                height: h,
                                nchannels: d,
                                rowstride: w * d,
                                bbox))
                {
                    stop = true;
                }

                while (!stop)
                {
                    data = readPixelsToBuffer((nint)buffer);
                    bool b = data.Item1;
                    double t = data.Item2;
                    if (!b)
                    {
                        this.stop = true;
                    }
                    else
                    {
                        var res = this.tracker.Update(
                                    pixels: (nint)buffer,
                                    width: w,
                                    height: h,
                                    nchannels: d,
                                    rowstride: w * d);
                        if (!res.HasValue)
                        {
                            this.stop = true;
                        }
                        else
                        {
                            // Only frames where the tracker returned a box are recorded, and each
                            // one raises OnProgress with its time.
                            track.Add((t, res.Value.Item1, res.Value.Item2, res.Value.Item3, res.Value.Item4));
                            if (OnProgress != null)
                                OnProgress(this, t);
                        }
                    }
                }

                // The native tracker is released while the buffer is still pinned, whether the run
                // ended by read failure, tracker loss or Stop.
                tracker.Destroy();
            }
            // Smoothing replaces track, so OnFinished and later GetTrack calls see the smoothed
            // list.
            this.SmoothTrack(2);
            if (this.OnFinished != null)
                OnFinished(this, track);
        }

        /// <summary>
        /// Returns null if Run has never been called.
        /// </summary>
        public List<(double, double, double, double, double)> GetTrack()
        {
            return this.track;
        }

        /// <summary>
        /// Centred moving average over 2K+1 entries of x, y, w and h, with the window narrowed
        /// evenly near both ends. With K = 2 and 10 entries, entry 0 keeps its value, entry 1
        /// averages entries 0 to 2, and entries 2 to 7 average five entries. Times are kept as they
        /// are.
        /// </summary>
        private void SmoothTrack(int K)
        {
            var Obj = new double[5 * track.Count];
            int i = 0;
            foreach(var b in this.track)
            {
                Obj[5 * i] = b.Item1; 
                Obj[5 * i + 1] = b.Item2;
                Obj[5 * i + 2] = b.Item3;
                Obj[5 * i + 3] = b.Item4; 
                Obj[5 * i + 4] = b.Item5; 
                ++i;
            }

            var smoothtrack = new List<(double, double, double, double, double)>();
            var sum = new double[4];
            for (i = 0; i < track.Count; ++i)
            {
                int nh = K;
                // Taking the smaller distance to either end keeps the window symmetric and inside
                // the list.
                if (i <= nh) nh = i;
                if (i + nh > track.Count - 1) nh = track.Count - 1 - i;

                sum[0] = 0;
                sum[1] = 0;
                sum[2] = 0;
                sum[3] = 0;

                for (int j = i - nh; j <= i + nh; ++j)
                {
                    sum[0] += Obj[j * 5 + 1];
                    sum[1] += Obj[j * 5 + 2];
                    sum[2] += Obj[j * 5 + 3];
                    sum[3] += Obj[j * 5 + 4];
                }
                smoothtrack.Add((Obj[i * 5], sum[0] / (2 * nh + 1), sum[1] / (2 * nh + 1), sum[2] / (2 * nh + 1), sum[3] / (2 * nh + 1)));
            }

            this.track = smoothtrack;

        }

        /// <summary>
        /// The run loop checks this flag once per frame, so the run ends after the frame in
        /// progress.
        /// </summary>
        public void Stop()
        {
            this.stop = true;
        }

    }

}
