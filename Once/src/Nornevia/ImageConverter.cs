/*
 * Wraps a native image scaling and pixel-format conversion context loaded from LIBPATH. The
 * constructor creates the handle, each Convert call passes plane pointers and line sizes to it,
 * and Dispose or the finalizer destroys it once. The byte-array Convert pins managed buffers,
 * fills four-entry pointer arrays and hands them to the pointer overload, which validates them and
 * calls the native routine. CalculateBufferSize is static and works without a context.
 */
using System;
using System.Runtime.InteropServices;

namespace Nornevia
{
    public partial class ImageConverter : IDisposable
    {
        private const string LIBPATH = "./ffio";
        /// <summary>
        /// Native context owned by this instance; set to zero once destroyed.
        /// </summary>
        private IntPtr _handle;
        private bool _disposed = false;

        /// <summary>
        /// Passed unchanged as an int to the native create call; the constructor defaults to
        /// ALGORITHM_BILINEAR.
        /// </summary>
        public const int ALGORITHM_FAST_BILINEAR = 0;
        public const int ALGORITHM_BILINEAR = 1;
        public const int ALGORITHM_BICUBIC = 2;
        public const int ALGORITHM_LANCZOS = 3;
        public const int ALGORITHM_POINT = 4;

        public ImageConverter(
            int srcWidth, 
            int srcHeight, 
            string srcFormat, 
            int dstWidth, 
            int dstHeight, 
            string dstFormat, 
            int algorithm = ALGORITHM_BILINEAR)
        {
            _handle = ImageConverterContext_create(srcWidth, srcHeight, srcFormat, dstWidth, dstHeight, dstFormat, algorithm);
            // A zero handle means native creation failed, so no object is left holding an unusable
            // context.
            if (_handle == IntPtr.Zero)
            {
                throw new Exception("Failed to create ImageConverter");
            }
        }

        public void Convert(IntPtr[] srcPlanes, int[] srcLinesizes, IntPtr[] dstPlanes, int[] dstLinesizes)
        {
            if (_disposed)
                throw new ObjectDisposedException("ImageConverter");
            
            // The native routine takes four-entry arrays; unused plane entries may be IntPtr.Zero.
            if (srcPlanes.Length < 4 || dstPlanes.Length < 4)
                throw new ArgumentException("Plane arrays must have at least 4 elements");
            
            if (srcLinesizes.Length < 4 || dstLinesizes.Length < 4)
                throw new ArgumentException("Linesize arrays must have at least 4 elements");

            int result = ImageConverter_convert(_handle, srcPlanes, srcLinesizes, dstPlanes, dstLinesizes);
            // Negative native results are errors, and the code is kept in the message.
            if (result < 0)
            {
                throw new Exception($"ImageConverter_convert failed with code {result}");
            }
        }

        public void Convert(byte[][] srcData, int[] srcLinesizes, byte[][] dstData, int[] dstLinesizes)
        {
            if (_disposed)
                throw new ObjectDisposedException("ImageConverter");

            // Destination handles are offset by srcData.Length so they never share slots with
            // source handles, e.g. 3 source and 2 destination arrays use slots 0–2 and 3–4.
            GCHandle[] handles = new GCHandle[srcData.Length + dstData.Length];
            try
            {
                IntPtr[] srcPlanes = new IntPtr[4];
                IntPtr[] dstPlanes = new IntPtr[4];

                // At most four planes are pinned per side; missing planes stay IntPtr.Zero.
                for (int i = 0; i < Math.Min(srcData.Length, 4); i++)
                {
                    handles[i] = GCHandle.Alloc(srcData[i], GCHandleType.Pinned);
                    srcPlanes[i] = handles[i].AddrOfPinnedObject();
                }

                for (int i = 0; i < Math.Min(dstData.Length, 4); i++)
                {
                    handles[srcData.Length + i] = GCHandle.Alloc(dstData[i], GCHandleType.Pinned);
                    dstPlanes[i] = handles[srcData.Length + i].AddrOfPinnedObject();
                }

                Convert(srcPlanes, srcLinesizes, dstPlanes, dstLinesizes);
            }
            finally
            {
                // Runs even if pinning or conversion throws; unused default entries report
                // IsAllocated false and are skipped.
                foreach (var handle in handles)
                {
                    if (handle.IsAllocated)
                        handle.Free();
                }
            }
        }

        public static int CalculateBufferSize(int width, int height, string pixelFormat, int alignment = 1)
        {
            int size = ImageConverter_calc_buffer_size(width, height, pixelFormat, alignment);
            if (size < 0)
            {
                throw new Exception("Failed to calculate buffer size");
            }
            return size;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // Clearing the handle and setting the flag make a second Dispose call a no-op.
                ImageConverterContext_destroy(_handle);
                _handle = IntPtr.Zero;
                _disposed = true;
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destroys the native context for instances that were never disposed.
        /// </summary>
        ~ImageConverter()
        {
            Dispose();
        }

        /// <summary>
        /// The native exports use the cdecl calling convention.
        /// </summary>
        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] {typeof(System.Runtime.CompilerServices.CallConvCdecl)})]
        private static partial void ImageConverterContext_destroy(IntPtr converter);

        [LibraryImport(LIBPATH)]
        [UnmanagedCallConv(CallConvs = new[] {typeof(System.Runtime.CompilerServices.CallConvCdecl)})]
        private static partial int ImageConverter_convert(
            IntPtr converter, 
            IntPtr[] src_data, 
            int[] src_linesize, 
            IntPtr[] dst_data, 
            int[] dst_linesize);
    }
}
