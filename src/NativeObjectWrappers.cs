/*
 * Wraps raw native pointers in disposable managed objects. Each of the two abstract bases keeps
 * the one pointer passed to its constructor and frees it through the overridable
 * DeleteNativeObject, either on Dispose or from the finalizer. IsValid reports whether the pointer
 * is non-zero and the first word it points to is non-zero. FilterWheel nests
 * NativeStateMachinePtr, a NativePointerBase, for its state machine pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Thorlabs.MotionControl.FilterWheelCLI
{
    public interface INativeObjectWrapper
    {
        bool IsValid();
        IntPtr GetIntPtr();
    }

    public abstract partial class NativePointerBase : IDisposable, INativeObjectWrapper
    {
        /// <summary>
        /// Owned pointer, set once by the constructor and cleared to IntPtr.Zero only by an
        /// explicit Dispose.
        /// </summary>
        private IntPtr m_NativePtr;

        protected NativePointerBase(IntPtr ptr)
        {
            m_NativePtr = ptr;
        }

        /// <summary>
        /// Finalizer path: frees through DeleteNativeObject without touching other managed objects;
        /// it does not run once Dispose has suppressed finalization.
        /// </summary>
        ~NativePointerBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Frees the native object; a subclass overrides this for its own deleter.
        /// </summary>
        protected virtual void DeleteNativeObject()
        {
            // The default deleter expects a block from Marshal.AllocHGlobal; a subclass wrapping
            // memory from another allocator must override this.
            Marshal.FreeHGlobal(m_NativePtr);
        }

        private void Release()
        {
            DeleteNativeObject();
            m_NativePtr = IntPtr.Zero;
        }

        public virtual bool IsValid()
        {
            if (m_NativePtr == IntPtr.Zero)
            {
                return false;
            }
            // Reads the first eight bytes of the pointed-to block, so that block must be at least
            // that large; a zero value counts as invalid.
            return Marshal.ReadInt64(m_NativePtr) != 0;
        }

        public virtual IntPtr GetIntPtr()
        {
            return m_NativePtr;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The explicit path frees and then clears the pointer, so IsValid returns false
                // and GetIntPtr returns zero afterwards.
                DeleteNativeObject();
                m_NativePtr = IntPtr.Zero;
            }
            else
            {
                DeleteNativeObject();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from freeing the same block a second time.
            GC.SuppressFinalize(this);
        }

        public IntPtr Ptr()
        {
            return m_NativePtr;
        }
    }

    public abstract partial class NativeResourceBase : IDisposable, INativeObjectWrapper
    {
        /// <summary>
        /// Follows the same ownership rules as NativePointerBase, without the Ptr accessor.
        /// </summary>
        private IntPtr m_NativePtr;

        protected NativeResourceBase(IntPtr ptr)
        {
            m_NativePtr = ptr;
        }

        ~NativeResourceBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Frees the native object; a subclass overrides this for its own deleter.
        /// </summary>
        protected virtual void DeleteNativeObject()
        {
            Marshal.FreeHGlobal(m_NativePtr);
        }

        private void Release()
        {
            DeleteNativeObject();
            m_NativePtr = IntPtr.Zero;
        }

        public virtual bool IsValid()
        {
            if (m_NativePtr == IntPtr.Zero)
            {
                return false;
            }
            return Marshal.ReadInt64(m_NativePtr) != 0;
        }

        public virtual IntPtr GetIntPtr()
        {
            return m_NativePtr;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DeleteNativeObject();
                m_NativePtr = IntPtr.Zero;
            }
            else
            {
                DeleteNativeObject();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
