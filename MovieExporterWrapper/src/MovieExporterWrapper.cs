using System;
using System.Security.Permissions;

namespace MovieExporterWrapper
{
    public class MovieExporterWrapper : IDisposable
    {
        /// <summary>
        /// Defaults apply until a setter runs. The setters store any value unchecked, so a frame
        /// rate of zero is accepted.
        /// </summary>
        uint m_FrameRate = 30;
        Quality m_MovieQuality = Quality.High;
        Format m_MovieFormat = Format.Mp4;

        bool m_bIsInitialized = false;
        /// <summary>
        /// IntPtr.Zero means no library is loaded, and every release path checks for it before
        /// calling FreeLibrary.
        /// </summary>
        IntPtr m_hMovieExporterDll;
        CreateMovieExporter m_pExporter;

        public uint FrameRate
        {
            get
            {
                return m_FrameRate;
            }
            set
            {
                m_FrameRate = value;
            }
        }

        public Quality MovieQuality
        {
            get
            {
                return m_MovieQuality;
            }
            set
            {
                m_MovieQuality = value;
            }
        }

        public Format MovieFormat
        {
            get
            {
                return m_MovieFormat;
            }
            set
            {
                m_MovieFormat = value;
            }
        }

        private bool IsInitialized()
        {
            // Ready only when the flag is set and both the exporter and its inner native exporter
            // are non-null; any one missing means not ready.
            return (m_bIsInitialized && m_pExporter != null && m_pExporter.m_pMovieExporter != null);
        }

        //Implement IDisposable.
        //Do not make this method virtual.
        //A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptionsAttribute]
        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals true, dispose all managed
            // and unmanaged resources.
            if (disposing)
            {
                // Free unmanaged resources
                if (m_hMovieExporterDll != IntPtr.Zero)
                {
                    Module1.FreeLibrary(m_hMovieExporterDll);
                    m_hMovieExporterDll = IntPtr.Zero;
                }
            }
            else if(!disposing)
            {
                // Call the appropriate methods to clean up
                // unmanaged resources here.
                // If disposing is false,
                // only the following code is executed.
                Cleanup();
            }
        }

        /// <summary>
        /// Reached from Dispose(false), when the object was never disposed, so it touches only the
        /// native library handle.
        /// </summary>
        private void Cleanup()
        {
            //called if not disposed

            // Free unmanaged resources
            if (m_hMovieExporterDll != IntPtr.Zero)
            {
                Module1.FreeLibrary(m_hMovieExporterDll);
                m_hMovieExporterDll = IntPtr.Zero;
            }
        }

        private void ReleaseLibrary()
        {
            // Free unmanaged resources
            if (m_hMovieExporterDll != IntPtr.Zero)
            {
                Module1.FreeLibrary(m_hMovieExporterDll);
                m_hMovieExporterDll = IntPtr.Zero;
            }
        }
    }
}
