/*
 * Converts objects to and from byte arrays in two separate ways. One is .NET binary serialization
 * through BinaryFormatter, with a general pair and a geometry-typed pair. The other is COM
 * persistence through ole32, which saves an object implementing IPersistStream into a
 * memory-backed stream and recreates it from those bytes. Bytes from one method are meant for its
 * partner, and the two formats are not interchangeable. No state is kept between calls.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace ZenreVik.Helpers
{
    class ObjectFunctions
    {
        /// <summary>
        /// PreserveSig = false turns a failing HRESULT from these ole32 calls into an exception, so
        /// no return codes are checked below.
        /// </summary>
        [DllImport("ole32.dll", PreserveSig = false)]
        private static extern IStream CreateStreamOnHGlobal(IntPtr hGlobal, 
          bool fDeleteOnRelease);
        [DllImport("ole32.dll", PreserveSig = false)]
        private static extern void OleSaveToStream(
          IPersistStream pPStm, IStream pStm);
        [DllImport("ole32.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        private static extern object OleLoadFromStream(
          IStream pStm, [In] ref Guid riid);

        /// <summary>
        /// The methods must stay in this order, because COM calls them by vtable slot after the
        /// IUnknown methods. The Guid is the standard IPersistStream interface ID.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
          Guid("00000109-0000-0000-c000-000000000046")]
        internal interface IPersistStream
        {
            void GetClassID(out Guid pClassID);
            /// <summary>
            /// IsDirty keeps its raw HRESULT: 0 means changed since the last save, and 1 means
            /// unchanged.
            /// </summary>
            [PreserveSig]
            int IsDirty();
            void Load(IStream pstm);
            void Save(IStream pstm, [MarshalAs(UnmanagedType.Bool)]bool fClearDirty);
            void GetSizeMax(out long pcbSize);
        }

        internal static byte[] SerializedObjectToByteArray(object obj)
        {
            // A null object gives null. Any other object must be serializable, or Serialize
            // throws.
            if (obj == null) return null;

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, obj);
            return ms.ToArray();
        }

        internal static object ByteArrayToSerializedObject(byte[] arrBytes)
        {
            MemoryStream memStream = new MemoryStream();
            BinaryFormatter binForm = new BinaryFormatter();
            memStream.Write(arrBytes, 0, arrBytes.Length);
            // Rewinds after writing, because Deserialize reads from the current position, which is
            // the end.
            memStream.Seek(0, SeekOrigin.Begin);
            return binForm.Deserialize(memStream);
        }

        internal static byte[] ObjectToByteArray(object obj)
        {
            // A null handle asks ole32 for new memory, and true frees that memory when the stream
            // is released.
            IStream pStream = CreateStreamOnHGlobal(IntPtr.Zero, true);
            // obj must implement IPersistStream or the cast throws. OleSaveToStream writes the
            // class ID before the object's data, which lets ByteArrayToObject rebuild the object.
            OleSaveToStream((IPersistStream)obj, pStream);
            pStream.Seek(0, 0, IntPtr.Zero);

            System.Runtime.InteropServices.ComTypes.STATSTG streamStat;
            pStream.Stat(out streamStat, 0);
            // Sizes the array from the stream length that Stat reports. The count of bytes read
            // goes to a four-byte unmanaged buffer that is freed right after.
            byte[] managedBytes = new byte[streamStat.cbSize];
            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
            pStream.Read(managedBytes, managedBytes.Length, intPtr);
            var bytesRead = Marshal.ReadInt32(intPtr);
            Marshal.FreeHGlobal(intPtr);
            return managedBytes;
        }

        internal static object ByteArrayToObject(byte[] arrBytes)
        {
            IStream pStream = CreateStreamOnHGlobal(IntPtr.Zero, true);
            pStream.SetSize(arrBytes.Length);

            IntPtr intPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
            pStream.Write(arrBytes, arrBytes.Length, intPtr);
            var bytesWritten = Marshal.ReadInt32(intPtr);
            Marshal.FreeHGlobal(intPtr);

            pStream.Seek(0, 0, IntPtr.Zero);

            // OleLoadFromStream reads the class ID, creates that object, loads its data and
            // returns the interface named by riid.
            Guid riid = typeof(IPersistStream).GUID;
            return (IPersistStream)OleLoadFromStream(pStream, ref riid);
        }

        internal static byte[] GeometryToByteArray(GeoAPI.Geometries.IGeometry obj)
        {
            if (obj == null) return null;

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, obj);
            return ms.ToArray();
        }

        internal static GeoAPI.Geometries.IGeometry ByteArrayToGeometry(byte[] arrBytes)
        {
            using (MemoryStream memStream = new MemoryStream())
            {
                BinaryFormatter binForm = new BinaryFormatter();
                memStream.Write(arrBytes, 0, arrBytes.Length);
                memStream.Seek(0, SeekOrigin.Begin);
                // The cast throws if the bytes hold anything other than a geometry. Bytes that
                // SerializedObjectToByteArray produced from a geometry also work here.
                return (GeoAPI.Geometries.IGeometry)binForm.Deserialize(memStream);
            }
        }
    }
}
