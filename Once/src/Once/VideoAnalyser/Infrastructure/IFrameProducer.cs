/*
 * Frame source contract: GetInfo reports size and rate, ReadPixelsToBuffer fills a native buffer
 * per frame.
 */
namespace Once.VideoAnalyser.Infrastructure
{
    public interface IFrameProducer
    {
        (int width, int height, int size, double fps) GetInfo();
        (bool isEOF, double pts) ReadPixelsToBuffer(nint baseptr);
    }
}
