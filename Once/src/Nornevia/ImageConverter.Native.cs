using System.Runtime.InteropServices;

namespace Nornevia
{
    /// <summary>
    /// The native calls that ImageConverter's constructor and CalculateBufferSize make (ffio),
    /// declared in the same form as the others.
    /// </summary>
    public partial class ImageConverter
    {
        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] {typeof(System.Runtime.CompilerServices.CallConvCdecl)})]
        private static partial IntPtr ImageConverterContext_create(int src_w, int src_h, [MarshalAs(UnmanagedType.LPUTF8Str)] string src_fmt,
            int dst_w, int dst_h, [MarshalAs(UnmanagedType.LPUTF8Str)] string dst_fmt, int algorithm);

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] {typeof(System.Runtime.CompilerServices.CallConvCdecl)})]
        private static partial int ImageConverter_calc_buffer_size(int w, int h, [MarshalAs(UnmanagedType.LPUTF8Str)] string pixfmt, int align);
    }
}
