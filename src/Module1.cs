/*
 * Connects native viewer and scanner structs to managed objects, and runs this module's load and
 * unload sequence. Native structs keep managed objects reachable through a GCHandle stored as an
 * Int64 in their first eight bytes. Copy, Free, Get and Set helpers manage those slots. Viewer
 * callbacks obtain a DentalScannerBase from their callback struct and forward draw events to it.
 * Loading stores a progress message in a string root before each stage and counts itself through
 * jx with Interlocked. On failure it unwinds that count and throws a ModuleLoadException carrying
 * the stored message. Unloading runs once, guarded by ModuleLoaded and UnloadStarted, and a
 * reference-counted lock object is set up alongside the exit-callback lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using DentalBaseDotNet;
using DentalScanner;

internal unsafe partial class Module1
{
    /// <summary>
    /// Every static below carries FixedAddressValueType, so each keeps one address for its whole
    /// lifetime and native code can hold pointers to it.
    /// </summary>
    [FixedAddressValueType]
    internal static d.Progress.State NativeInitializationState;
    [FixedAddressValueType]
    internal static bool DefaultDomainInitialized;
    [FixedAddressValueType]
    internal static d.Progress.State ProcessInitializationState;
    [FixedAddressValueType]
    internal static d.Progress.State VtableInitializationState;
    [FixedAddressValueType]
    internal static int UnloadStarted;
    [FixedAddressValueType]
    internal static int ModuleLoaded;
    [FixedAddressValueType]
    internal static d.Progress.State AppDomainInitializationState;
    /// <summary>
    /// The app-domain exit list: the begin and end pointers are stored through EncodePointer and
    /// are equal while the list is empty. The size counts slots, not bytes. _initatexit_app_domain
    /// sets all three.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// LockRefCount counts AddLockReference calls not yet matched by RemoveLockReference.
    /// LockHandle is read by GetLockHandle as the IntPtr form of a GCHandle, and CreateLock clears
    /// it.
    /// </summary>
    [FixedAddressValueType]
    internal static int LockRefCount;
    [FixedAddressValueType]
    internal static void* LockHandle;

    /// <summary>
    /// Windows pointer encoding: a value stored through EncodePointer gives back the real address
    /// only after DecodePointer.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* DecodePointer(void* Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern void* EncodePointer(void* Ptr);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern std.locale.id* LocaleIdConstruct(std.locale.id* a0, ulong a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void NativeInitialize();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.ColorRGBA* ColorRGBAConstruct(DentalBase.ColorRGBA* a0, double a1, double a2, double a3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void NativeTextActionA(sbyte* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool ViewerCheckMouseButton(DentalBase.Viewer* a0, DentalBase.MouseButtons a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.String* GetNativeString();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void AcquirationLockDestruct(DentalBase.Renderer.AcquirationLock* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void NativeTextActionB(sbyte* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* __RTDynamicCast(void* a0, int a1, void* a2, void* a3, int a4);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void ReferenceBaseDestruct(DentalBase.ReferenceBase* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void ReferenceBaseConstruct(DentalBase.ReferenceBase* a0, DentalBase.ReferenceAble* a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.String* StringCopy(DentalBase.String* a0, DentalBase.String* a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int StringCompare(DentalBase.String* a0, DentalBase.String* a1, int a2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void StringConstruct(DentalBase.String* a0, sbyte* a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void StringDestruct(DentalBase.String* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* GetNativeTextA(int a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* GetNativeTextB(int a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* a0, int a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* a0, void* a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* a0, void* a1, int a2, void* a3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern std.exception* ExceptionConstruct(std.exception* a0, std.exception* a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.OBox3* OBox3Construct(DentalBase.OBox3* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* a0, _s__ThrowInfo* a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(ulong a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void ExceptionDestruct(std.exception* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void NativeRelease(void* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* a0, void* a1, ulong a2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* my_realloc(void* a0, ulong a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* my_malloc(ulong a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void my_free(void* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool WatchDogCheck(DentalBase.AsyncOperationWatchDog* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void WatchDogSignal(DentalBase.AsyncOperationWatchDog* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.AsyncOperationWatchDog* WatchDogConstruct(DentalBase.AsyncOperationWatchDog* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.ColorRGBA* ColorRGBAConstructEmpty(DentalBase.ColorRGBA* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.ce* RendererCreate(DentalBase.Renderer* a0, DentalBase.ce* a1, int a2, int a3, [MarshalAs(UnmanagedType.U1)] bool a4);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.TextureDescriptor* TextureDescriptorConstruct(DentalBase.TextureDescriptor* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool AcquirationLockIsValid(DentalBase.Renderer.AcquirationLock* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.Renderer.AcquirationLock* AcquirationLockConstruct(DentalBase.Renderer.AcquirationLock* a0, DentalBase.Renderer* a1, int a2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void RendererMatrixBegin(DentalBase.Renderer* a0, DentalBase.Renderer.MatrixMode a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.ColorRGBA* ColorRGBAConstructDefault(DentalBase.ColorRGBA* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void RendererSetMatrix(DentalBase.Renderer* a0, DentalBase.h* a1, DentalBase.Renderer.MatrixMode a2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.RetVal RendererSetRange(DentalBase.Renderer* a0, float a1, float a2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void RendererMatrixEnd(DentalBase.Renderer* a0, DentalBase.Renderer.MatrixMode a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern DentalBase.IMesh* GetDefaultMesh();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void fpreset();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void RenderLockRelease(DentalBase.IMesh.RenderLock* a0, [MarshalAs(UnmanagedType.U1)] bool a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void RenderLockConstruct(DentalBase.IMesh.RenderLock* a0, DentalBase.IMesh* a1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void ReferenceBaseRelease(DentalBase.ReferenceBase* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void SeExceptionDestruct(DentalBase.SE_Exception* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern std.exception* ExceptionConstruct(std.exception* a0, sbyte** a1, int a2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void* NativeAllocate(ulong a0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int a0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* a0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Does nothing with either argument.
    /// </summary>
    internal static void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// Runs the ReferenceBase destructor on the object's address. The overloads for ae, af and ce
    /// do the same, each reading its pointer as a ReferenceBase at that address.
    /// </summary>
    internal static void DestroyObject(DentalBase.aa* target)
    {
        ReferenceBaseDestruct((DentalBase.ReferenceBase*)target);
    }

    internal static void DestroyObject(DentalBase.ae* target)
    {
        ReferenceBaseDestruct((DentalBase.ReferenceBase*)target);
    }

    internal static void DestroyObject(DentalBase.af* target)
    {
        ReferenceBaseDestruct((DentalBase.ReferenceBase*)target);
    }

    /// <summary>
    /// Runs before the viewer draws its objects. When the scanner's PointCloudRenderingSize is
    /// positive, every object with a mesh, at least one vertex and no triangles gets that size as a
    /// negated LineThickness. The scanner's own handler then runs. A null scanner skips everything.
    /// </summary>
    internal static void OnDrawObjectsBefore(ScannerDentalBaseViewerCallbacks* callbacks)
    {
        DentalScannerBase dds = lt(callbacks);
        if (dds != null)
        {
            // A size of 0 or less, or NaN, fails this test and leaves every object's LineThickness
            // as it is.
            if (dds.PointCloudRenderingSize > 0.0)
            {
                Viewer viewer = dds.ViewerForScannerRendering;
                // With a positive size but no viewer, the method returns here, so
                // OnViewerDrawObjectsBefore is not called on this path.
                if (viewer == null)
                {
                    return;
                }
                float lineThickness = (float)dds.PointCloudRenderingSize;
                // The enumerator is driven by hand; the MoveNext before the do-while means an
                // empty list does no work.
                List<ViewerObject>.Enumerator enumerator = viewer.ViewerObjects.GetEnumerator();
                if (enumerator.MoveNext())
                {
                    do
                    {
                        ViewerObject viewerObject = enumerator.Current;
                        // Only vertex-only meshes qualify. VertexCount 500 with TriangleCount 0
                        // matches, while any triangle count above zero leaves the object
                        // untouched.
                        if (viewerObject.GetMesh() != null && viewerObject.VertexCount > 0 && viewerObject.TriangleCount == 0)
                        {
                            // The size is stored with its sign flipped: a PointCloudRenderingSize
                            // of 3.0 becomes LineThickness -3.0. The float cast in between rounds
                            // values that have no exact float form.
                            viewerObject.LineThickness = (double)(-(double)lineThickness);
                        }
                    }
                    while (enumerator.MoveNext());
                }
            }
            // Reached whenever a scanner was found and either the size is not positive or the pass
            // over the viewer objects finished.
            dds.OnViewerDrawObjectsBefore();
        }
    }

    /// <summary>
    /// Forwards the after-HUD draw event to the scanner, when one is found for these callbacks.
    /// </summary>
    internal static void OnDrawHudAfter(ScannerDentalBaseViewerCallbacks* callbacks)
    {
        DentalScannerBase dds = lt(callbacks);
        if (dds != null)
        {
            dds.OnViewerDrawHudAfter();
        }
    }

    internal static void DestroyEmpty(DentalBase.h* target)
    {
    }

    internal static void DestroyStdObject(std.aw* target)
    {
        mi(target, true, 0ul);
    }

    /// <summary>
    /// Copies a viewer root by allocating a second Normal handle to the same Viewer, instead of
    /// sharing the source's handle. Each copy must be freed on its own with FreeViewerRoot, and
    /// freeing one leaves the other valid.
    /// </summary>
    [SpecialName]
    internal static ax* CopyViewerRoot(ax* target, ax* source)
    {
        // Rebuilds the GCHandle from the 64-bit slot value; the source slot must hold a live
        // handle.
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)source));
        IntPtr intPtr = GCHandle.ToIntPtr(GCHandle.Alloc(gCHandle.Target));
        *(long*)target = intPtr.ToInt64();
        return target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeViewerRoot(ax* root)
    {
        // Frees the handle and zeroes the slot, so this struct no longer keeps the Viewer
        // reachable.
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        gCHandle.Free();
        *(long*)root = 0L;
    }

    [SecuritySafeCritical]
    internal static Viewer GetViewer(ax* root)
    {
        // Returns null when the handle's target is null. A target of another type makes the cast
        // throw InvalidCastException.
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        return (Viewer)gCHandle.Target;
    }

    /// <summary>
    /// Same scheme as CopyViewerRoot, for the scanner: each copy gets a fresh handle and needs its
    /// own FreeScannerRoot.
    /// </summary>
    [SpecialName]
    internal static ay* CopyScannerRoot(ay* target, ay* source)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)source));
        IntPtr intPtr = GCHandle.ToIntPtr(GCHandle.Alloc(gCHandle.Target));
        *(long*)target = intPtr.ToInt64();
        return target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeScannerRoot(ay* root)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        gCHandle.Free();
        *(long*)root = 0L;
    }

    /// <summary>
    /// Reads the scanner through the stored handle; a null target gives null.
    /// </summary>
    [SecuritySafeCritical]
    internal static DentalScannerBase GetScanner(ay* root)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        return (DentalScannerBase)gCHandle.Target;
    }

    /// <summary>
    /// Frees the handle that holds the WeakReference object itself, then zeroes the slot.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeWeakRoot(bd* root)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        gCHandle.Free();
        *(long*)root = 0L;
    }

    [SecuritySafeCritical]
    internal static WeakReference GetWeakReference(bd* root)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        return (WeakReference)gCHandle.Target;
    }

    /// <summary>
    /// Swaps the WeakReference held by the root. The same instance, compared by reference, is a
    /// no-op. Otherwise the old one is disposed if it implements IDisposable, and the new one,
    /// possibly null, is stored.
    /// </summary>
    internal static void ResetWeakReference(msclr.bc* root, WeakReference newReference)
    {
        if ((object)GetWeakReference((bd*)root) != (object)newReference)
        {
            if (GetWeakReference((bd*)root) != null)
            {
                IDisposable disposable = GetWeakReference((bd*)root) as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            // Reuses the root's existing handle, so the root must already hold an allocated handle
            // at this point.
            SetWeakReference((bd*)root, newReference);
        }
    }

    /// <summary>
    /// Replaces the target of the existing handle rather than allocating a new one, so the slot
    /// value stays the same and no handle is added.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static bd* SetWeakReference(bd* root, WeakReference value)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        gCHandle.Target = value;
        return root;
    }

    /// <summary>
    /// Builds an arrow from startPoint to endPoint in the given viewer and colours both diffuse and
    /// specular with mat. It sets BodyRadiusToLengthRatio to 2.0, then adds the arrow to the viewer
    /// and makes it visible before returning it.
    /// </summary>
    internal static ArrowObject GetNewArrow(Viewer scene, Vec3 startPoint, Vec3 endPoint, System.Drawing.Color mat)
    {
        LineSegment where = new LineSegment(startPoint, endPoint);
        ArrowObject arrowObject = new ArrowObject(scene, where);
        arrowObject.SetColorDiffuseAndSpecular(mat);
        arrowObject.BodyRadiusToLengthRatio = 2.0;
        arrowObject.IsAddedToViewer = true;
        arrowObject.Visible = true;
        return arrowObject;
    }

    internal static void DestroyObject(DentalBase.ce* target)
    {
        ReferenceBaseDestruct((DentalBase.ReferenceBase*)target);
    }

    internal static void DestroyEmpty(DentalBase.cd* target)
    {
    }

    /// <summary>
    /// Returns true while __native_dllmain_reason still holds uint.MaxValue. Otherwise it returns
    /// true for every reason except 0 and 1: reason 2 gives true, reason 1 gives false.
    /// </summary>
    internal static bool CanRunManagedCode()
    {
        int flag;
        if (__native_dllmain_reason == 4294967295u)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        if (flag == 0)
        {
            return true;
        }
        int flag3;
        if (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u)
        {
            flag3 = 1;
        }
        else
        {
            flag3 = 0;
        }
        return flag3 != 0;
    }

    /// <summary>
    /// Used when cleanup after a load failure fails as well. innerException is the first error and
    /// nestedException, which may be null, is the second.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new d.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new d.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new d.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds the handler to d.ModuleUninitializer; RegisterUnloadEvents uses this to hook
    /// OnDomainUnload.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        d.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Returns 0 on every call.
    /// </summary>
    [SecuritySafeCritical]
    internal static int DefaultDomainCallback(void* cookie)
    {
        GC.KeepAlive(2147483647);
        return 0;
    }

    /// <summary>
    /// Because &amp;&amp; binds before ||, this is true when oi() holds and jt is false. It is also
    /// true when oj() holds, jw is false and __native_startup_state is still __uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    internal static bool ShouldInitializeNative()
    {
        int flag;
        if (oi() && !jt || oj() && !jw && __native_startup_state == __enative_startup_state.__uninitialized)
        {
            flag = 1;
        }
        else
        {
            flag = 0;
        }
        return flag != 0;
    }

    internal static bool GetDomainFlag()
    {
        return jv;
    }

    /// <summary>
    /// This and the Reset methods below each put one static back to its starting value: 0, false or
    /// d.Progress.State.Idle.
    /// </summary>
    internal static void ResetModuleLoaded()
    {
        ModuleLoaded = 0;
    }

    internal static void ResetUnloadStarted()
    {
        UnloadStarted = 0;
    }

    internal static void ResetDefaultDomainInitialized()
    {
        DefaultDomainInitialized = false;
    }

    internal static void ResetNativeInitializationState()
    {
        NativeInitializationState = d.Progress.State.Idle;
    }

    internal static void ResetVtableInitializationState()
    {
        VtableInitializationState = d.Progress.State.Idle;
    }

    internal static void ResetAppDomainInitializationState()
    {
        AppDomainInitializationState = d.Progress.State.Idle;
    }

    internal static void ResetProcessInitializationState()
    {
        ProcessInitializationState = d.Progress.State.Idle;
    }

    /// <summary>
    /// Stores this stage's failure message in the language-support string root before calling om().
    /// If om() throws, a later GetStringRoot on the same root yields this message.
    /// </summary>
    [SecurityCritical]
    internal static void InitializeDefaultAppDomain(d.LanguageSupport* languageSupport)
    {
        SetStringRoot((cm*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        om();
    }

    /// <summary>
    /// Same message-first order as InitializeDefaultAppDomain, then registers OnDomainUnload as a
    /// module uninitializer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void RegisterUnloadEvents(d.LanguageSupport* languageSupport)
    {
        SetStringRoot((cm*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(OnDomainUnload));
    }

    [SecurityCritical]
    internal static void UninitializeAppDomain()
    {
        Module1._app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback and clears jt. Only if ka was set does _cexit run,
    /// __native_startup_state return to __uninitialized and ka get cleared. jw is cleared either
    /// way, and 0 is returned.
    /// </summary>
    [SecurityCritical]
    internal static int UninitializeDefaultDomain(void* cookie)
    {
        _exit_callback();
        jt = false;
        if (ka)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            ka = false;
        }
        jw = false;
        return 0;
    }

    /// <summary>
    /// Runs at most once: ModuleLoaded must be nonzero and Interlocked.Exchange must find
    /// UnloadStarted at 0, so a second caller sees 1 and skips. The decrement of jx is taken before
    /// UninitializeAppDomain, and pf() runs afterwards only if that decrement reached zero.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void OnDomainUnload(object source, EventArgs arguments)
    {
        if (ModuleLoaded != 0 && Interlocked.Exchange(ref UnloadStarted, 1) == 0)
        {
            bool flag = Interlocked.Decrement(ref jx) == 0;
            UninitializeAppDomain();
            if (flag)
            {
                pf();
            }
        }
    }

    /// <summary>
    /// Undoes InitializeLanguageSupport's increment of jx with the same sequence as OnDomainUnload.
    /// An error raised meanwhile is rethrown as ModuleLoadExceptionHandlerException holding both
    /// the original and the cleanup error. The untyped catch covers thrown objects that are not
    /// Exceptions, with null passed as the nested error.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void Cleanup(d.LanguageSupport* languageSupport, Exception innerException)
    {
        try
        {
            bool flag = Interlocked.Decrement(ref jx) == 0;
            UninitializeAppDomain();
            if (flag)
            {
                pf();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Gives the struct a fresh string root with a null target; DestructLanguageSupport must free
    /// it.
    /// </summary>
    [SecurityCritical]
    internal static d.LanguageSupport* ConstructLanguageSupport(d.LanguageSupport* languageSupport)
    {
        AllocStringRoot((cm*)languageSupport);
        return languageSupport;
    }

    [SecurityCritical]
    internal static void DestructLanguageSupport(d.LanguageSupport* languageSupport)
    {
        FreeStringRoot((cm*)languageSupport);
    }

    /// <summary>
    /// Loads the module inside constrained regions. The string root starts with a generic message
    /// and keeps whatever message was stored last, and that text becomes the ModuleLoadException
    /// message on failure.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void InitializeLanguageSupport(d.LanguageSupport* languageSupport)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetStringRoot((cm*)languageSupport, "The C++ module failed to load.\n");
            // The increment of jx and the setting of flag sit in the finally of an empty try, so a
            // thread abort cannot land between them. flag then tells the handlers whether the
            // count must be undone.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref jx);
                flag = true;
            }
            pc(languageSupport);
        }
        catch (Exception innerException)
        {
            // Cleanup runs only if the increment happened. If Cleanup itself fails, its nested
            // exception propagates instead of the ModuleLoadException below.
            if (flag)
            {
                Cleanup(languageSupport, innerException);
            }
            // For example, if om() throws after InitializeDefaultAppDomain stored its message, the
            // exception text names the default appdomain stage rather than the generic failure.
            ThrowModuleLoadException(GetStringRoot((cm*)languageSupport), innerException);
        }
        catch
        {
            if (flag)
            {
                Cleanup(languageSupport, null);
            }
            ThrowModuleLoadException(GetStringRoot((cm*)languageSupport), null);
        }
    }

    /// <summary>
    /// Allocates a Normal handle with a null target and stores its IntPtr as an Int64 in the root's
    /// first eight bytes. GetStringRoot returns null until SetStringRoot is called.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static cm* AllocStringRoot(cm* root)
    {
        IntPtr intPtr = GCHandle.ToIntPtr(GCHandle.Alloc(null));
        *(long*)root = intPtr.ToInt64();
        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeStringRoot(cm* root)
    {
        // After this the slot is zero, so SetStringRoot and GetStringRoot must not be used on the
        // root until it is allocated again.
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        gCHandle.Free();
        *(long*)root = 0L;
    }

    /// <summary>
    /// Retargets the existing handle, so the same root takes a new message at each load stage
    /// without allocating.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static cm* SetStringRoot(cm* root, string value)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        gCHandle.Target = value;
        return root;
    }

    [SecuritySafeCritical]
    internal static string GetStringRoot(cm* root)
    {
        GCHandle gCHandle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Returns the GCHandle boxed as a ValueType when LockHandle is set, or null when it is not.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static ValueType GetLockHandle()
    {
        if (LockHandle != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(LockHandle));
        }
        return null;
    }

    /// <summary>
    /// LockHandle is cleared before pt(value) runs.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void CreateLock(object value)
    {
        LockHandle = null;
        pt(value);
    }

    /// <summary>
    /// The lock counts as created whenever pu() returns non-null.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static bool IsLockCreated()
    {
        int flag;
        if (pu() == null)
        {
            flag = 0;
        }
        else
        {
            flag = 1;
        }
        return flag != 0;
    }

    /// <summary>
    /// The first reference creates the lock object and resets the count, which leaves LockRefCount
    /// at 1. Each later call adds one, so three calls give 3. The count is not updated atomically.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AddLockReference()
    {
        if (!IsLockCreated())
        {
            CreateLock(new object());
            LockRefCount = 0;
        }
        LockRefCount = LockRefCount + 1;
    }

    /// <summary>
    /// When the count falls to exactly 0, pv() runs; after three adds, the third remove triggers
    /// it.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void RemoveLockReference()
    {
        LockRefCount = LockRefCount - 1;
        if (LockRefCount == 0)
        {
            pv();
        }
    }

    /// <summary>
    /// Blocks until the monitor on pu()'s object is held. Monitor.Enter throws
    /// ArgumentNullException on a null object, which is why TryEnterLock checks for the lock first.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(pu());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(pu());
    }

    /// <summary>
    /// The "try" only concerns whether the lock exists. When it does, EnterLock still waits until
    /// the monitor is free, and then true is returned.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static bool TryEnterLock()
    {
        bool result = false;
        if (IsLockCreated())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Exits only when the lock exists. The calling thread must hold the monitor, since
    /// Monitor.Exit throws SynchronizationLockException otherwise.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (IsLockCreated())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Adds a reference, creating the lock if needed, then reports whether the lock now exists.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static bool AcquireLockReference()
    {
        AddLockReference();
        return IsLockCreated();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLockReference()
    {
        RemoveLockReference();
    }

    /// <summary>
    /// Sets up an empty exit-callback list of 32 slots, since 256 bytes hold 32 eight-byte function
    /// pointers. The start is stored encoded and the end equals the start to mark the list empty.
    /// Returns 1, or 0 with nothing allocated when the lock reference is not confirmed.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_m()
    {
        bool expected = true;
        int result = 0;
        if (AcquireLockReference() == expected)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            ki = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            kj = ki;
            kh = 32uL;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Builds the same 32-slot, 256-byte list in the app-domain fields. Unlike _initatexit_m,
    /// result starts at 1, so it returns 1 whether or not the list was allocated.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static int _initatexit_app_domain()
    {
        bool expected = true;
        int result = 1;
        if (AcquireLockReference() == expected)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return result;
    }

    /// <summary>
    /// Gets the handle of the module that defines d.ThisModule, which ResolveMethodPointer resolves
    /// tokens against.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(d.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Reads the pointer value as a 32-bit method metadata token and resolves it within this
    /// module. Returns the method's native entry point as a function pointer.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)(IntPtr)(void*)methodToken).GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
