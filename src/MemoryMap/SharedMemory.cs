using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using Utility;

namespace MemoryMap {
    /// <summary>
    /// One block of simulator values, shared with the simulator interface through a map backed by a
    /// file in ApplicationSettings.dataFilePath named after the class that declares the block's
    /// layout T. Numbers are doubles and texts fixed-length ANSI, laid out in field order.
    /// </summary>
    public abstract class SharedMemory<T> where T : struct {
        public static T data;
        private static MemoryMappedViewAccessor view;

        public static void openOrCreate() {
            string path = Path.Combine(ApplicationSettings.dataFilePath, typeof(T).DeclaringType.Name);
            view = MemoryMappedFile.CreateFromFile(path, FileMode.OpenOrCreate, null, Marshal.SizeOf(typeof(T))).CreateViewAccessor();
        }

        public static void initialize() {
            data = new T();
        }

        public static void read() {
            byte[] bytes = new byte[Marshal.SizeOf(typeof(T))];
            view.ReadArray(0, bytes, 0, bytes.Length);
            GCHandle pinned = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try {
                data = (T)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(T));
            } finally {
                pinned.Free();
            }
        }

        protected static void clear(string field) {
            int offset = (int)Marshal.OffsetOf(typeof(T), field);
            int size = ((MarshalAsAttribute)typeof(T).GetField(field).GetCustomAttributes(typeof(MarshalAsAttribute), false)[0]).SizeConst;
            view.WriteArray(offset, new byte[size], 0, size);
        }
    }
}
