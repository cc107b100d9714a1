using System;
using System.Runtime.InteropServices;

namespace PRIVIVAN.Citrix.Common
{
    /// <summary>
    /// Frames channel buffers: an enum value as the first bytes of a buffer, as many as its
    /// underlying type's size, low byte first.
    /// </summary>
    public static class DataArrayExtensions
    {
        public static byte[] ConvertDataToArray<T>(this T data) where T : struct, Enum
        {
            byte[] bytes = BitConverter.GetBytes(Convert.ToInt64(data));
            Array.Resize(ref bytes, Marshal.SizeOf(Enum.GetUnderlyingType(typeof(T))));
            return bytes;
        }

        public static T ReadDataFromArray<T>(this byte[] buffer) where T : struct, Enum
        {
            var bytes = new byte[sizeof(long)];
            Array.Copy(buffer, bytes, Marshal.SizeOf(Enum.GetUnderlyingType(typeof(T))));
            return (T)Enum.ToObject(typeof(T), BitConverter.ToInt64(bytes, 0));
        }
    }
}
