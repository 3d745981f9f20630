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
            // A negative width or height wraps to a large uint in this cast.
            return this.GetImage(((uint)(width)), ((uint)(height)), 3.141592653589793D, 0, angle);
        }

        public unsafe BitmapSource GetEdgeImage() {
            // Returns null rather than calling native code unless both the generator and the
            // polyhedron exist.
            if ((this.m_pImageGenerator != null) 
                        && (this.m_pPolyhedron != null)) {
                return this.GetImage(true);
            }

            return null;
        }

        public unsafe System.UIntPtr GetPolyhedron() {
            // Zero when no polyhedron is held.
            System.UIntPtr p = ((System.UIntPtr)(((void*)(this.m_pPolyhedron))));
            return p;
        }
        
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p) {
            // Both branches call gi(), so native cleanup is identical whether the flag is true or
            // false.
            if (p) {
                this.gi();
            }
            else {
                this.gi();
            }
        }
        
        public void Dispose() {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
