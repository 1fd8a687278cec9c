/*
 * Contract for a tracker: initialise it on a raw pixel buffer with a starting box, update it per
 * frame to get a box or null, then destroy it.
 */
namespace Once.VideoAnalyser.AI
{
    public interface ITracker
    {
        bool Initialize(nint pixels, int width, int height, int nchannels, int rowstride, (float, float, float, float) box);
        (float, float, float, float)? Update(nint pixels, int width, int height, int nchannels, int rowstride);
        void Destroy();
    }
}
