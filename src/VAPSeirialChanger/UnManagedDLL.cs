using System;
using System.Runtime.InteropServices;

namespace VAPSeirialChanger
{
    /// <summary>
    /// Owns one native library handle: the constructor loads it by path, GetProcDelegate turns a
    /// named export into a delegate of type T, and Dispose frees the library, after which those
    /// delegates must not be called.
    /// </summary>
    class UnManagedDLL : IDisposable
    {

        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32")]
        private static extern bool FreeLibrary(IntPtr hModule);

        public UnManagedDLL(string lpFileName)
        {
            // A failed load leaves a zero handle instead of throwing.
            this.moduleHandle = LoadLibrary(lpFileName);
        }

        public IntPtr ModuleHandle
        {
            get
            {
                return this.moduleHandle;
            }
        }

        public T GetProcDelegate<T>(string method)
            where T : class
        {
            // A missing export yields zero, and the delegate conversion then throws.
            IntPtr procAddress = GetProcAddress(this.moduleHandle, method);
            return Marshal.GetDelegateForFunctionPointer(procAddress, typeof(T)) as T;
        }

        public void Dispose()
        {
            FreeLibrary(this.moduleHandle);
        }

        private IntPtr moduleHandle;
    }
}
