// Stands in for the native image library behind the IDC_ calls: named images of 8-bit (0 to 255) or
// signed 16-bit pixels, reached through IntPtr handles. Calls return 0 on success and a negative
// error code otherwise, as the library does.
using System;
using System.Collections.Generic;

namespace NationalInstruments.VisionCommon
{
    public static class BitmapHelper
    {
        public const int ErrorInvalidImage = -1;

        sealed class NativeImage
        {
            public int Width;
            public int Height;
            public int BitDepth = 8;
            public int[] Pixels = new int[0];
        }

        static readonly Dictionary<string, IntPtr> _handlesByName = new Dictionary<string, IntPtr>();
        static readonly Dictionary<IntPtr, NativeImage> _images = new Dictionary<IntPtr, NativeImage>();
        static readonly object _lock = new object();

        static NativeImage Find(IntPtr image)
        {
            NativeImage found;
            _images.TryGetValue(image, out found);
            return found;
        }

        /// <summary>0 when the handle holds no image, 1 when it does.</summary>
        public static int IDC_IsValidImage(IntPtr image)
        {
            lock (_lock)
                return Find(image) == null ? 0 : 1;
        }

        /// <summary>Finds the image of that name, or creates an empty 8-bit one, and sets the handle.</summary>
        public static int IDC_GetPrivateImageByName(string name, ref IntPtr image)
        {
            lock (_lock)
            {
                IntPtr handle;
                if (!_handlesByName.TryGetValue(name, out handle))
                {
                    handle = new IntPtr(_images.Count + 1);
                    _images.Add(handle, new NativeImage());
                    _handlesByName.Add(name, handle);
                }
                image = handle;
                return 0;
            }
        }

        /// <summary>Copies the named image's size, depth and pixels into the image behind the handle.</summary>
        public static int IDC_CopyImage(string sourceName, IntPtr destination)
        {
            lock (_lock)
            {
                IntPtr sourceHandle;
                NativeImage target = Find(destination);
                if (target == null || sourceName == null || !_handlesByName.TryGetValue(sourceName, out sourceHandle))
                    return ErrorInvalidImage;
                NativeImage source = _images[sourceHandle];
                return IDC_SetImage(destination, source.Width, source.Height, source.BitDepth, source.Pixels);
            }
        }

        /// <summary>Sets the image's size, depth (8 or 16) and pixels, row by row.</summary>
        public static int IDC_SetImage(IntPtr image, int width, int height, int bitDepth, int[] pixels)
        {
            lock (_lock)
            {
                NativeImage target = Find(image);
                if (target == null || pixels.Length != width * height)
                    return ErrorInvalidImage;
                target.Width = width;
                target.Height = height;
                target.BitDepth = bitDepth;
                target.Pixels = (int[])pixels.Clone();
                return 0;
            }
        }

        public static int IDC_GetImageInfo(IntPtr image, out int width, out int height, out int bitDepth)
        {
            lock (_lock)
            {
                NativeImage found = Find(image);
                width = height = bitDepth = 0;
                if (found == null)
                    return ErrorInvalidImage;
                width = found.Width;
                height = found.Height;
                bitDepth = found.BitDepth;
                return 0;
            }
        }

        /// <summary>Copies the image's pixels, row by row, into a buffer of width times height.</summary>
        public static int IDC_GetImagePixels(IntPtr image, int[] pixels)
        {
            lock (_lock)
            {
                NativeImage found = Find(image);
                if (found == null || pixels.Length != found.Pixels.Length)
                    return ErrorInvalidImage;
                Array.Copy(found.Pixels, pixels, pixels.Length);
                return 0;
            }
        }
    }
}
