using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Nornevia;

/// <summary>
/// The native open call that FrameWriter.Open makes (ffio: FrameWriter_open), declared in the
/// same form as the other FrameWriter imports.
/// </summary>
public partial class FrameWriter
{
    [UnmanagedCallConv(CallConvs = [typeof(CallConvCdecl)])]
    [DllImport(LIBPATH, ExactSpelling = true)]
    private static extern nint FrameWriter_open([MarshalAs(UnmanagedType.LPUTF8Str)] string output, int width, int height, double fps,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string vcodec, [MarshalAs(UnmanagedType.LPUTF8Str)] string optdict,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string inpPixfmt, int videoBitrate, int gopSize, int hasAudio, OnMsgCallback onMsg);
}
