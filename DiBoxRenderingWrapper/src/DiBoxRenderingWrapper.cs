/*
 * Wraps a native image generator and polyhedron, held as raw pointers next to a native module
 * handle, and exposes them to managed code as WPF bitmaps and a raw address. The public GetImage
 * and GetEdgeImage forward to other GetImage overloads, and every release path calls gi.
 */
namespace DiBoxRenderingWrapper {
    using System.Windows.Media.Imaging;
    
    public unsafe partial class DiBoxRenderingWrapper : System.IDisposable {
        
        private HINSTANCE__* m_hDll;
        
        private DiBoxRendering.IImageGenerator2_1* m_pImageGenerator;
        
        private DiBoxRendering.IPolyhedron* m_pPolyhedron;

        private void ReleaseResources() {
            this.gi();
        }
        
        public BitmapSource GetImage(int width, int height, double angle) {
            // The caller's angle is passed last, after the fixed values Math.PI and 0.
            return this.GetImage(((uint)(width)), ((uint)(height)), System.Math.PI, 0, angle);
        }

        public unsafe BitmapSource GetEdgeImage() {
            // Returns null without rendering when either native pointer is unset.
            if ((this.m_pImageGenerator != null) 
                        && (this.m_pPolyhedron != null)) {
                return this.GetImage(true);
            }

            return null;
        }

        public unsafe System.UIntPtr GetPolyhedron() {
            // Returns zero when no polyhedron pointer is held.
            return (System.UIntPtr)this.m_pPolyhedron;
        }
        
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing) {
            // Both branches call gi, so explicit disposal and the non-disposing path release
            // resources the same way.
            if (disposing) {
                this.gi();
            }
            else {
                this.gi();
            }
        }
        
        public void Dispose() {
            this.Dispose(true);
            // Skips finalization because gi has already run.
            System.GC.SuppressFinalize(this);
        }
    }
}
