/*
 * Declares the native functions the rest of the class calls, then adds small managed bodies around
 * them. Dialog hooks report a template id, report no help and route messages to handlers. A table
 * of file-status rules decides which source-control operations may run. Thin helpers work over
 * native containers and iterators. Module startup and shutdown keep state in fixed-address static
 * fields and a few unnamed counters: a GCHandle message holder that must be allocated before it is
 * set or read, a reference-counted lock that at-exit setup acquires first, and a domain-unload
 * path that runs once, guarded by isInitialized and isUninitialized.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using NORNERIO.Ralbetro;
using b;

internal unsafe partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each static value field like this one at a single address for
    /// the life of the app domain, so a native pointer to it stays valid. ResetInitProgressA writes
    /// Uninitialized back into this tracker.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State initProgressA;

    /// <summary>
    /// ResetInitFlag sets this back to false.
    /// </summary>
    [FixedAddressValueType]
    internal static bool initFlag;

    /// <summary>
    /// ResetInitProgressB sets this tracker back to Uninitialized without touching the other three.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State initProgressB;

    [FixedAddressValueType]
    internal static Progress.State initProgressC;

    /// <summary>
    /// Once-guard for DomainUnload: Interlocked.Exchange stores 1, and only the caller that finds
    /// the old value 0 runs the unload steps. ResetIsUninitialized puts it back to 0 so a later
    /// unload can run again.
    /// </summary>
    [FixedAddressValueType]
    internal static int isUninitialized;

    /// <summary>
    /// DomainUnload returns at once while this is 0, and ResetIsInitialized sets it to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int isInitialized;

    [FixedAddressValueType]
    internal static Progress.State initProgressD;

    /// <summary>
    /// Capacity of the app-domain exit list in entries, not bytes. _initatexit_app_domain sets it
    /// to 32 for a 256-byte block, which is eight bytes per function pointer in a 64-bit process.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Start of the app-domain exit list, kept in the form EncodePointer returns, so it must pass
    /// through DecodePointer before it is dereferenced.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// End of the filled part of the app-domain exit list. _initatexit_app_domain sets it equal to
    /// the start, which marks the list as empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Counts AddLockReference calls not yet matched by RemoveLockReference. When it drops to 0,
    /// auf is called. AddLockReference restarts it at 0 whenever it creates a new lock object.
    /// </summary>
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Raw GCHandle value. GetLockHandle turns a non-null value back into a GCHandle, and
    /// SetLockObject sets it to null before handing the new object to aud.
    /// </summary>
    [FixedAddressValueType]
    internal static void* lockHandle;

    /// <summary>
    /// Reverses EncodePointer. The exit-list setup methods store only encoded pointers, so any
    /// reader of those fields must call this first.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static unsafe extern void* DecodePointer(void* Ptr);

    /// <summary>
    /// _initatexit_m and _initatexit_app_domain pass each new exit-list block through this and keep
    /// only the encoded result.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static unsafe extern void* EncodePointer(void* Ptr);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool aur(ATL.v* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void aus(ATL.v* A_0, char* A_1, int A_2, char* A_3, int A_4);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* aut(ATL.w* A_0, ATL.IAtlStringMgr* A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.IAtlStringMgr* auu(ATL.w* A_0);

    /// <summary>
    /// Zero-filled allocation of A_0 elements of A_1 bytes each. _recalloc below takes the block to
    /// resize plus the same count and size pair.
    /// </summary>
    [DllImport("api-ms-win-crt-heap-l1-1-0.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* calloc(ulong A_0, ulong A_1);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _recalloc(void* A_0, ulong A_1, ulong A_2);

    [DllImport("api-ms-win-crt-heap-l1-1-0.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* A_0);

    /// <summary>
    /// ThrowLastError reads the thread's last Win32 error through this import before mapping it to
    /// an HRESULT.
    /// </summary>
    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetLastError();

    /// <summary>
    /// Converts UTF-16 text to a multibyte code page. MultiByteToWideChar further down converts in
    /// the other direction with a matching argument order.
    /// </summary>
    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint A_0, uint A_1, char* A_2, int A_3, sbyte* A_4, int A_5, sbyte* A_6, int* A_7);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* auv(CFileDialog* A_0, ATL.w* A_1);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long auw(CFileDialog* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void aux(CFileDialog* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CFileDialog* auy(CFileDialog* A_0, int A_1, char* A_2, char* A_3, uint A_4, char* A_5, CWnd* A_6, uint A_7, int A_8);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MODULE_STATE* AfxGetModuleState();

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint IsDlgButtonChecked(HWND__* A_0, int A_1);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegSetValueExW(HKEY__* A_0, char* A_1, uint A_2, uint A_3, byte* A_4, uint A_5);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void auz(AFX_MAINTAIN_STATE2* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MODULE_STATE* AfxGetStaticModuleState();

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MAINTAIN_STATE2* ava(AFX_MAINTAIN_STATE2* A_0, AFX_MODULE_STATE* A_1);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avb(CWnd* A_0, ATL.w* A_1);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* avc(HWND__* A_0);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CheckDlgButton(HWND__* A_0, int A_1, uint A_2);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegQueryValueExW(HKEY__* A_0, char* A_1, uint* A_2, uint* A_3, byte* A_4, uint* A_5);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* GetModuleHandleW(char* A_0);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegCreateKeyExW(HKEY__* A_0, char* A_1, uint A_2, char* A_3, uint A_4, uint A_5, _SECURITY_ATTRIBUTES* A_6, HKEY__** A_7, uint* A_8);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegCloseKey(HKEY__* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe StrPtr* avd(ClientApi* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe StrPtr* ave(ClientApi* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe StrPtr* avf(ClientApi* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* aut(ATL.w* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe StrPtr* avg(ClientApi* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* aut(ATL.w* A_0, sbyte* A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* avh(ATL.v* A_0);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetDlgItemTextW(HWND__* A_0, int A_1, char* A_2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avi(ClientApi* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ClientApi* avj(ClientApi* A_0);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HWND__* GetDlgItem(HWND__* A_0, int A_1);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HWND__* SetFocus(HWND__* A_0);

    [DllImport("kernelbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avk(ATL.w* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int avl(ATL.w* A_0, uint A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int avm(ATL.v* A_0);

    /// <summary>
    /// ThrowHResult calls this only for the value 0x8007000E.
    /// </summary>
    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void AfxThrowMemoryException();

    /// <summary>
    /// ThrowHResult passes every other HRESULT here unchanged, including 0.
    /// </summary>
    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void AfxThrowOleException(int A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int avn(char* A_0);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* aut(ATL.w* A_0, char* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avo(StrBuf* A_0, StrPtr* A_1);

    [DllImport("msvcp71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avp(std._Lockit* A_0);

    [DllImport("msvcp71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std._Lockit* avq(std._Lockit* A_0, int A_1);

    [DllImport("msvcp71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avr(void* A_0);

    /// <summary>
    /// One-argument release used by DeleteObject, DeleteOwnedPointer and FreeContainer. The
    /// two-argument delete overload in this class has an empty body and frees nothing.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* A_0);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long SendMessageW(HWND__* A_0, uint A_1, ulong A_2, long A_3);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PostMessageW(HWND__* A_0, uint A_1, ulong A_2, long A_3);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int EnableWindow(HWND__* A_0, int A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int avs(ATL.w* A_0, char* A_1);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWnd* avt(CWnd* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avu(CWnd* A_0, char* A_1);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* avv(ATL.w* A_0, ATL.w* A_1);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _splitpath(sbyte* A_0, sbyte* A_1, sbyte* A_2, sbyte* A_3, sbyte* A_4);

    /// <summary>
    /// AllocateNodes calls this with _Count * 48, only after checking that the product fits in 64
    /// bits, and treats a null return as failure.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong A_0);

    [DllImport("msvcp71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avw(std._Container_base0* A_0);

    [DllImport("msvcp71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void avx();

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avy(sbyte* A_0);

    [DllImport("vcruntime140.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* A_0, _s__ThrowInfo* A_1);

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* A_0, int A_1);

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* A_0);

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* A_0, void* A_1);

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* A_0, void* A_1, int A_2, void* A_3);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* aut(ATL.w* A_0, ATL.w* A_1);

    /// <summary>
    /// A_1 is the destination size in characters and A_3 the most characters to copy, so a
    /// too-small destination is reported through the return value instead of being overrun.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int wcsncpy_s(char* A_0, ulong A_1, char* A_2, ulong A_3);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* aut(ATL.w* A_0, [MarshalAs(UnmanagedType.U2)] char A_1, int A_2);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* avz(ATL.w* A_0, ATL.v* A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* avz(ATL.w* A_0, char* A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int awa(ATL.w* A_0, char* A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int awb(ATL.w* A_0, int A_1, int A_2);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int awc(ATL.w* A_0, [MarshalAs(UnmanagedType.U2)] char A_1, [MarshalAs(UnmanagedType.U2)] char A_2);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int awc(ATL.w* A_0, char* A_1, char* A_2);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* awd(ATL.w* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int awe(ATL.w* A_0, char* A_1);

    [DllImport("kernelbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint awf(char* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CPlex* awg(CPlex** A_0, ulong A_1, ulong A_2);

    /// <summary>
    /// Milliseconds since system start as a 32-bit count, which wraps to 0 after about 49.7 days,
    /// so differences between two readings should be taken in unsigned arithmetic.
    /// </summary>
    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetTickCount();

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long DispatchMessageW(tagMSG* A_0);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int TranslateMessage(tagMSG* A_0);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PeekMessageW(tagMSG* A_0, HWND__* A_1, uint A_2, uint A_3, uint A_4);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateProcessW(char* A_0, char* A_1, _SECURITY_ATTRIBUTES* A_2, _SECURITY_ATTRIBUTES* A_3, int A_4, uint A_5, void* A_6, char* A_7, _STARTUPINFOW* A_8, _PROCESS_INFORMATION* A_9);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CloseHandle(void* A_0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetFileTime(void* A_0, _FILETIME* A_1, _FILETIME* A_2, _FILETIME* A_3);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* CreateFileW(char* A_0, uint A_1, uint A_2, _SECURITY_ATTRIBUTES* A_3, uint A_4, uint A_5, void* A_6);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void awi(Error* A_0);

    [DllImport("shlwapi.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* PathCombineW(char* A_0, char* A_1, char* A_2);

    [DllImport("shlwapi.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PathRemoveFileSpecW(char* A_0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetModuleFileNameW(HINSTANCE__* A_0, char* A_1, uint A_2);

    [DllImport("shlwapi.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* PathFindExtensionW(char* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* awj(ATL.v* A_0, int A_1);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* _itoa(int A_0, sbyte* A_1, int A_2);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MultiByteToWideChar(uint A_0, uint A_1, sbyte* A_2, int A_3, char* A_4, int A_5);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* avv(ATL.w* A_0, sbyte* A_1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint GetFileAttributesW(char* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe __POSITION* awk(CStringList* A_0, ATL.w* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe StrPtr* awl(StrDict* A_0, sbyte* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void awm(ClientApi* A_0, int A_1, int A_2, int A_3, int A_4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe StrPtr* awn(ClientApi* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CharSetApi.CharSet awo(sbyte* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void awp(CDialog* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int awq(CWnd* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int awr(CWnd* A_0, CWnd* A_1, int A_2, int A_3, int A_4, int A_5, uint A_6);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int GetWindowRect(HWND__* A_0, tagRECT* A_1);

    /// <summary>
    /// CreateDialogFromTemplateId passes the numeric template id to this in the pointer-typed
    /// second argument.
    /// </summary>
    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int akc(CDialog* A_0, char* A_1, CWnd* A_2);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWinThread* AfxGetThread();

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void aws(CDialog* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CDialog* awt(CDialog* A_0);

    /// <summary>
    /// CompareElements calls this when either of its pointer arguments is null.
    /// </summary>
    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void AfxThrowInvalidArgException();

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* avv(ATL.w* A_0, char* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void awu(Error* A_0, StrBuf* A_1, int A_2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ErrorId* awv(Error* A_0, int A_1);

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* aww(ulong A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void avo(StrBuf* A_0, sbyte* A_1);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int atoi(sbyte* A_0);

    /// <summary>
    /// A_1 is the destination size and A_3 the byte count, so a copy larger than the destination
    /// fails instead of writing past it.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int memcpy_s(void* A_0, ulong A_1, void* A_2, ulong A_3);

    [DllImport("msvcp71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std._Container_base12* awx(std._Container_base12* A_0);

    [DllImport("msvcp71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void awy(std._Container_base12* A_0);

    [DllImport("msvcp71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void awz(std._Container_base12* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U2)]
    internal static extern unsafe char axa(ATL.v* A_0, int A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int axb(ATL.w* A_0, [MarshalAs(UnmanagedType.U2)] char A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* axc(ATL.w* A_0, ATL.w* A_1, int A_2);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* axd(ATL.w* A_0, ATL.w* A_1, int A_2);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* aut(ATL.w* A_0, sbyte* A_1, ATL.IAtlStringMgr* A_2);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint axe(CArchive* A_0, void* A_1, uint A_2);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void AfxThrowArchiveException(int A_0, char* A_1);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axf(CArchive* A_0, void* A_1, uint A_2);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ulong axg(CArchive* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axh(CArchive* A_0, ATL.w* A_1, long A_2);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axi(CArchive* A_0, ulong A_1);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axj(CPlex* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axk(sbyte* A_0);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void awk(CStringList* A_0, CStringList* A_1);

    /// <summary>
    /// Elapsed time from this and QueryPerformanceFrequency is the counter difference divided by
    /// the frequency. For example, 3,000,000 ticks at 10,000,000 per second is 0.3 seconds.
    /// </summary>
    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int QueryPerformanceCounter(_LARGE_INTEGER* A_0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int QueryPerformanceFrequency(_LARGE_INTEGER* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axl(ATL.v* A_0, int A_1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int MoveFileW(char* A_0, char* A_1);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int DeleteFileW(char* A_0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RemoveDirectoryW(char* A_0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int SetFileAttributesW(char* A_0, uint A_1);

    [DllImport("shlwapi.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PathFileExistsW(char* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axn(CStringList* A_0);

    [DllImport("OLEAUT32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void SysFreeString(char* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe __POSITION* awk(CStringList* A_0, char* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axo(ClientApi* A_0, sbyte* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axp(ClientApi* A_0, sbyte* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axq(ClientApi* A_0, sbyte* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axr(ClientApi* A_0, sbyte* A_1);

    [DllImport("ADVAPI32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RegOpenKeyExW(HKEY__* A_0, char* A_1, uint A_2, uint A_3, HKEY__** A_4);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HICON__* LoadIconW(HINSTANCE__* A_0, char* A_1);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axs(CStringList* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CStringList* axt(CStringList* A_0, long A_1);

    /// <summary>
    /// CanPerformOperation calls this once per query. Only operations 3 and 10 change their rule
    /// when it reports a directory.
    /// </summary>
    [DllImport("shlwapi.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int PathIsDirectoryW(char* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* axu(CFileFind* A_0, ATL.w* A_1);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int axv(CFileFind* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int axw(CFileFind* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int axx(CFileFind* A_0, char* A_1, uint A_2);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void axy(CFileFind* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CFileFind* axz(CFileFind* A_0);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* avz(ATL.w* A_0, [MarshalAs(UnmanagedType.U2)] char A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.v* aya(ATL.v* A_0, ATL.IAtlStringMgr* A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.IAtlStringMgr* AfxGetStringManager();

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ayb(ATL.v* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ayc(ATL.v* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* ayd(ATL.v* A_0, int A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void aye(ClientUser* A_0);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* A_0, void* A_1, ulong A_2);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ayf(ATL.w* A_0, [MarshalAs(UnmanagedType.U2)] char A_1);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ayg(ATL.w* A_0, char* A_1, int A_2);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* ayh(ATL.w* A_0);

    [DllImport("atl71.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ATL.w* ayi(ATL.w* A_0, ATL.w* A_1, int A_2, int A_3);

    /// <summary>
    /// Each output buffer is followed by its size in characters, so every part of the split path is
    /// bounded separately.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wsplitpath_s(char* A_0, char* A_1, ulong A_2, char* A_3, ulong A_4, char* A_5, ulong A_6, char* A_7, ulong A_8);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint GetCurrentThreadId();

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe AFX_MODULE_STATE* AfxGetAppModuleState();

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int CreateDirectoryW(char* A_0, _SECURITY_ATTRIBUTES* A_1);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* getenv(sbyte* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ayj(ClientApi* A_0, Error* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ayk(ClientApi* A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ayl(ClientApi* A_0, sbyte* A_1, ClientUser* A_2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void aym(StrDict* A_0, sbyte* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ayn(StrDict* A_0, int A_1, sbyte** A_2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ayo(ClientApi* A_0, KeepAlive* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ayp(ClientApi* A_0, Error* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ayq(ClientApi* A_0, sbyte* A_1, sbyte* A_2);

    /// <summary>
    /// A_1 is the size of the output buffer in characters, and the four later arguments are the
    /// parts joined into the path.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wmakepath_s(char* A_0, ulong A_1, char* A_2, char* A_3, char* A_4, char* A_5);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint WaitForSingleObject(void* A_0, uint A_1);

    [DllImport("USER32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint MsgWaitForMultipleObjects(uint A_0, void** A_1, int A_2, uint A_3, uint A_4);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* A_0);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint FormatMessageW(uint A_0, void* A_1, uint A_2, uint A_3, char* A_4, uint A_5, sbyte** A_6);

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* A_0);

    [DllImport("p4api.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* bed(void* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int ayr(CWinApp* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ays(CWinApp* A_0);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe CWinApp* ayt(CWinApp* A_0, char* A_1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int InternalDllMain(HINSTANCE__* A_0, uint A_1, void* A_2);

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int AfxIsModuleDll();

    [DllImport("mfc90u.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe HINSTANCE__* AfxGetInstanceHandleHelper();

    /// <summary>
    /// ConstructPostRawDllMain calls this with a null module handle and reason 1, and
    /// DetachRawDllMain calls it with reason 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int RawDllMain(HINSTANCE__* A_0, uint A_1, void* A_2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("vcruntime140.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int A_0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint A_0);

    /// <summary>
    /// ExitCallback calls this only while abr is set, and clears abr right after, so it runs once
    /// per setting of that flag.
    /// </summary>
    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("vcruntime140.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* A_0);

    [DllImport("ucrtbase.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Always writes the dialog template id 4013 through the out pointer, whatever p points to.
    /// </summary>
    internal static unsafe void ConfigDialogGetDialog(CDlgPerforceConfig* p, uint* out_uiDialogID)
    {
        *out_uiDialogID = 4013;
    }

    /// <summary>
    /// Reports that this dialog has no help. ConfigDialogHelp also returns false, so a help request
    /// is never handled here.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ConfigDialogHasHelp(CDlgPerforceConfig* p)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ConfigDialogHelp(CDlgPerforceConfig* p, HWND__* in_hWnd)
    {
        return false;
    }

    /// <summary>
    /// Routes dialog messages by number and returns true only when a handler reports the message
    /// handled. out_lResult is never written, so it keeps whatever the caller put there.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ConfigDialogWindowProc(CDlgPerforceConfig* p, HWND__* in_hWnd, uint in_message, ulong in_wParam, long in_lParam, long* out_lResult)
    {
        bool result = false;
        // Message 272 runs adm, but result stays false, so the caller still treats the message as
        // not handled.
        if (in_message == 272)
        {
            adm(p, in_hWnd);
        }
        else if ((in_message == 273) && ((ushort)(uint)(in_wParam >> 16) == 0))
        {
            // Once the high word of in_wParam is known to be 0, the low 16 bits are the command
            // id. For example, in_wParam 0x1391 gives 5009 and reaches ads, while 0x11391 has high
            // word 1 and is ignored.
            int commandId = (ushort)(uint)in_wParam;
            if (commandId == 1)
            {
                // Only commands 1 and 5009 can make this method return true. Any other command id
                // leaves result false.
                result = adn(p, in_hWnd);
            }
            else if (commandId == 5009)
            {
                result = ads(p, in_hWnd);
            }
        }
        return result;
    }

    /// <summary>
    /// Turns the thread's last Win32 error into an HRESULT and throws it through ThrowHResult, so
    /// control does not come back normally on the paths ThrowHResult takes.
    /// </summary>
    internal static void ThrowLastError()
    {
        uint num = GetLastError();
        uint num2;
        // A code that is 0 or negative as a signed int is already zero or has its top bit set, so
        // it passes through unchanged.
        if ((int)num <= 0)
        {
            num2 = num;
        }
        else
        {
            // A positive code keeps its low 16 bits and gains the 0x80070000 prefix; any bits
            // above 16 are dropped. For example, 5 becomes 0x80070005 and goes to
            // AfxThrowOleException, while 14 becomes 0x8007000E, equal to -2147024882, and goes to
            // AfxThrowMemoryException.
            num2 = (num & 65535u) | 2147942400u;
        }
        ThrowHResult((int)num2);
    }

    /// <summary>
    /// Always returns 0 and touches no state.
    /// </summary>
    internal static int _AfxInitManaged()
    {
        return 0;
    }

    /// <summary>
    /// -2147024882 is 0x8007000E, the one value sent to AfxThrowMemoryException. Every other value,
    /// including 0 and positive ones, reaches AfxThrowOleException with hr unchanged.
    /// </summary>
    internal static void ThrowHResult(int hr)
    {
        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }
        AfxThrowOleException(hr);
    }

    /// <summary>
    /// Always writes the dialog template id 4006 through the out pointer.
    /// </summary>
    internal static unsafe void DescriptionDialogGetDialog(CDlgPerforceDescription* p, uint* out_uiDialogID)
    {
        *out_uiDialogID = 4006;
    }

    /// <summary>
    /// Reports no help for this dialog, and DescriptionDialogHelp also declines every help request
    /// by returning false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DescriptionDialogHasHelp(CDlgPerforceDescription* p)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DescriptionDialogHelp(CDlgPerforceDescription* p, HWND__* in_hWnd)
    {
        return false;
    }

    /// <summary>
    /// Message 272 moves keyboard focus to control 4007 and returns false. Message 273 with high
    /// word 0 and command id 1 returns whatever aej returns. Every other message returns false, and
    /// out_lResult is never written.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool DescriptionDialogWindowProc(CDlgPerforceDescription* p, HWND__* in_hWnd, uint in_message, ulong in_wParam, long in_lParam, long* out_lResult)
    {
        bool result = false;
        if (in_message == 272)
        {
            SetFocus(GetDlgItem(in_hWnd, 4007));
        }
        else if ((in_message == 273) && ((ushort)(uint)(in_wParam >> 16) == 0) && ((ushort)(uint)in_wParam == 1))
        {
            result = aej(p, in_hWnd);
        }
        return result;
    }

    /// <summary>
    /// Only the two help hooks are defined here for this dialog, and both report that no help
    /// exists.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NewFilesDialogHasHelp(CDlgPerforceOnNewFiles* p)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NewFilesDialogHelp(CDlgPerforceOnNewFiles* p, HWND__* in_hWnd)
    {
        return false;
    }

    /// <summary>
    /// Always writes the dialog template id 4000 through the out pointer.
    /// </summary>
    internal static unsafe void RenameDialogGetDialog(CDlgRename* p, uint* out_uiDialogID)
    {
        *out_uiDialogID = 4000;
    }

    /// <summary>
    /// Reports no help for this dialog, and RenameDialogHelp likewise returns false for every
    /// request.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool RenameDialogHasHelp(CDlgRename* p)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool RenameDialogHelp(CDlgRename* p, HWND__* in_hWnd)
    {
        return false;
    }

    /// <summary>
    /// Forwards the list to agz unchanged.
    /// </summary>
    internal static unsafe void DestroyList(std.bx* p)
    {
        agz(p);
    }

    /// <summary>
    /// Empty two-argument overload. It frees nothing, unlike the one-argument delete import.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1)
    {
    }

    /// <summary>
    /// Empty body, so destroying an iterator base here releases nothing.
    /// </summary>
    internal static unsafe void DestroyIteratorBase(std._Iterator_base12* p)
    {
    }

    /// <summary>
    /// Copies the first eight bytes of p into t and returns t, treating the iterator's whole state
    /// as one 64-bit value.
    /// </summary>
    internal static unsafe std.cq* CopyIterator(std.br* p, std.cq* t)
    {
        *(long*)t = *(long*)p;
        return t;
    }

    /// <summary>
    /// Two iterators are equal exactly when their first eight bytes match. No container identity is
    /// compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorEquals(std.cp* p, std.cp* _Right)
    {
        return *(long*)p == *(long*)_Right;
    }

    /// <summary>
    /// Empty body, so destroying a value of this type releases nothing.
    /// </summary>
    internal static unsafe void DestroyValue(std.cx* p)
    {
    }

    /// <summary>
    /// Stores the node pointer as the iterator's only state and returns p, so the call can be used
    /// as an expression.
    /// </summary>
    internal static unsafe std.cr* InitIterator(std.cr* p, std.cw* _Pnode, std.bv* _Plist)
    {
        *(long*)p = (long)_Pnode;
        return p;
    }

    /// <summary>
    /// Returns raw storage for _Count nodes of 48 bytes each, with no construction of their
    /// contents.
    /// </summary>
    internal static unsafe std.cw* AllocateNodes(ulong _Count, std.cw* __unnamed001)
    {
        void* ptr = null;
        // A count of 0 returns null without calling @new, so a null result alone does not mean
        // failure.
        if (_Count != 0)
        {
            // 384307168202282325 is the largest count whose product with 48 fits in 64 bits:
            // 384307168202282325 * 48 = 18446744073709551600, and one more would pass 2^64 =
            // 18446744073709551616. A larger count, or a null from @new, calls avx and returns
            // null.
            if (384307168202282325uL < _Count || (ptr = @new(_Count * 48)) == null)
            {
                avx();
                return null;
            }
        }
        return (std.cw*)ptr;
    }

    /// <summary>
    /// Throws through AfxThrowInvalidArgException if either pointer is null, then reads the string
    /// pointer that pElement2 holds.
    /// </summary>
    internal static unsafe int CompareElements(ATL.w* pElement1, char** pElement2)
    {
        if (pElement1 == null || pElement2 == null)
        {
            AfxThrowInvalidArgException();
        }
        char* ptr = *pElement2;
        // Returns 1 when awe gives 0 and 0 for any other result, so callers get a yes-or-no flag
        // and not an ordering.
        return (awe(pElement1, ptr) == 0) ? 1 : 0;
    }

    /// <summary>
    /// DoDataExchange, Dump, AssertValid and Serialize all have empty bodies, so calling them
    /// moves, prints, checks or writes nothing.
    /// </summary>
    internal static unsafe void DoDataExchange(CWnd* p, CDataExchange* pDX)
    {
    }

    internal static unsafe void Dump(CObject* p, CDumpContext* dc)
    {
    }

    internal static unsafe void AssertValid(CObject* p)
    {
    }

    internal static unsafe void Serialize(CObject* p, CArchive* ar)
    {
    }

    /// <summary>
    /// Passes p to the one-argument delete import. The caller's own pointer is left as it was.
    /// </summary>
    internal static unsafe void DeleteObject(void* p)
    {
        delete(p);
    }

    /// <summary>
    /// Passes the numeric template id to akc in a pointer argument, the Win32 way of naming a
    /// resource by number.
    /// </summary>
    internal static unsafe int CreateDialogFromTemplateId(CDialog* p, uint nIDTemplate, CWnd* pParentWnd)
    {
        // The id is cut to 16 bits before it is widened to a pointer, so 4013 becomes the pointer
        // value 0xFAD, and an id of 70000 would become 4464.
        return akc(p, (char*)(ulong)(uint)(ushort)nIDTemplate, pParentWnd);
    }

    /// <summary>
    /// Reads the 64-bit value stored at the start of p, adds 312 to that value and not to p itself,
    /// and passes the sum to anh.
    /// </summary>
    internal static unsafe void DestroyOperation(PerforceSourceControl.Operation* p)
    {
        anh(*(long*)p + 312);
    }

    /// <summary>
    /// Appends one backslash through avz unless aur returns true or the character that axa returns
    /// at index avm - 1 is already a backslash. Calling it again on the same string adds nothing
    /// more.
    /// </summary>
    internal static unsafe void AppendBackslash(ATL.w* io_rPath)
    {
        // aur is tested first, and the && stops there when it returns true, so the index avm - 1
        // is never read in that case.
        if (!aur((ATL.v*)io_rPath) && (axa((ATL.v*)io_rPath, avm((ATL.v*)io_rPath) - 1) != '\\'))
        {
            avz(io_rPath, '\\');
        }
    }

    /// <summary>
    /// Maps an operation id to a menu type. Ids 1, 7, 8, 9 and 10 give 1, id 2 gives 2, and every
    /// other id, including 0 and 3 to 6, gives 0.
    /// </summary>
    internal static unsafe uint GetOperationMenuType(PerforceSourceControl* p, uint in_dwOperationID)
    {
        uint result = 0u;
        switch (in_dwOperationID)
        {
            case 1u:
            case 7u:
            case 8u:
            case 9u:
            case 10u:
                result = 1u;
                break;
            case 2u:
                result = 2u;
                break;
        }
        return result;
    }

    /// <summary>
    /// Forwards to alx with its fourth argument fixed to true. The file list, output map and
    /// timeout pass through unchanged.
    /// </summary>
    internal static unsafe ISourceControl.OperationResult GetFileStatus(PerforceSourceControl* p, SourceControlContainers.dd* in_rFilenameList, SourceControlContainers.db* out_rFileStatusMap, uint in_dwTimeoutMs)
    {
        return alx(p, in_rFilenameList, out_rFileStatusMap, true, in_dwTimeoutMs);
    }

    /// <summary>
    /// Forwards to anm unchanged.
    /// </summary>
    internal static unsafe void DestroyFirstMap(std.di* p)
    {
        anm(p);
    }

    /// <summary>
    /// Forwards to ano unchanged.
    /// </summary>
    internal static unsafe void DestroySecondMap(std.dj* p)
    {
        ano(p);
    }

    /// <summary>
    /// Deletes the pointer kept in the first eight bytes of p but leaves the old address in that
    /// slot, unlike FreeContainer, which zeros it.
    /// </summary>
    internal static unsafe void DeleteOwnedPointer(std.bs* p)
    {
        delete((void*)*(long*)p);
    }

    /// <summary>
    /// Forwards to awy after viewing p as a _Container_base12.
    /// </summary>
    internal static unsafe void DestroyContainer(std.aa* p)
    {
        awy((std._Container_base12*)p);
    }

    /// <summary>
    /// Calls awz first, then deletes the pointer stored at the start of p and zeros that slot. A
    /// second call would run awz again and pass null to delete.
    /// </summary>
    internal static unsafe void FreeContainer(std.z* p)
    {
        awz((std._Container_base12*)p);
        delete((void*)*(long*)p);
        *(long*)p = 0;
    }

    internal static unsafe void DestroyObject(CObject* p)
    {
    }

    /// <summary>
    /// Decides from the status flags whether one operation may run on one file. Each case needs at
    /// least one flag from a first set present and every flag of a second set absent. The switch
    /// works on in_operationID - 1, so case 0 is operation 1, and ids outside 1 to 13 leave result
    /// false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CanPerformOperation(PerforceSourceControl* p, PerforceSourceControl.OperationID in_operationID, PerforceSourceControl.FileStatus* in_rFileStatus, char* in_pszFilename, [MarshalAs(UnmanagedType.U1)] bool in_bMultiSelection)
    {
        bool result = false;
        // Evaluated on every call, even though only operations 3 and 10 use it.
        int isDirectory = PathIsDirectoryW(in_pszFilename);
        switch ((int)in_operationID - 1)
        {
            // Operation 1 needs InDepot without Added or Deleted. For example, InDepot | Modified
            // is allowed, but InDepot | Added is not.
            case 0:
                {
                    PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                    bool flag = false;
                    if ((fileStatus & PerforceSourceControl.FileStatus.InDepot) != 0 && (fileStatus & (PerforceSourceControl.FileStatus.Added | PerforceSourceControl.FileStatus.Deleted)) == 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
            // Operation 2 needs some local change or lock (Modified, Added, Deleted, CheckedOut,
            // Locked, MovedFrom or MovedTo) and forbids OutOfDate, CheckedOutByOther and
            // LockedByOther. For example, Modified | OutOfDate is refused.
            case 1:
                {
                    PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                    bool flag = false;
                    if ((fileStatus & (PerforceSourceControl.FileStatus.Modified | PerforceSourceControl.FileStatus.Added | PerforceSourceControl.FileStatus.Deleted | PerforceSourceControl.FileStatus.CheckedOut | PerforceSourceControl.FileStatus.Locked | PerforceSourceControl.FileStatus.MovedFrom | PerforceSourceControl.FileStatus.MovedTo)) != 0 && (fileStatus & (PerforceSourceControl.FileStatus.OutOfDate | PerforceSourceControl.FileStatus.CheckedOutByOther | PerforceSourceControl.FileStatus.LockedByOther)) == 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
            // Operation 3 needs InDepot for a plain file but LocalOnly for a directory. In both
            // cases Added, Deleted, CheckedOut or Locked blocks it.
            case 2:
                {
                    PerforceSourceControl.FileStatus requiredStatus = ((isDirectory == 0) ? PerforceSourceControl.FileStatus.InDepot : PerforceSourceControl.FileStatus.LocalOnly);
                    PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                    bool flag = false;
                    if ((fileStatus & requiredStatus) != 0 && (fileStatus & (PerforceSourceControl.FileStatus.Added | PerforceSourceControl.FileStatus.Deleted | PerforceSourceControl.FileStatus.CheckedOut | PerforceSourceControl.FileStatus.Locked)) == 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
            // Operation 4 needs CheckedOut and is refused when the file is Locked or
            // LockedByOther.
            case 3:
                {
                    PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                    bool flag = false;
                    if ((fileStatus & PerforceSourceControl.FileStatus.CheckedOut) != 0 && (fileStatus & (PerforceSourceControl.FileStatus.Locked | PerforceSourceControl.FileStatus.LockedByOther)) == 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
            // Operation 5 needs only the Locked flag, and no other flag changes the answer.
            case 4:
                {
                    PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                    result = (fileStatus & PerforceSourceControl.FileStatus.Locked) != 0;
                    break;
                }
            // Operation 6 needs only the LocalOnly flag, and no other flag changes the answer.
            case 5:
                {
                    PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                    result = (fileStatus & PerforceSourceControl.FileStatus.LocalOnly) != 0;
                    break;
                }
            // Operation 7 needs LocalOnly or InDepot with none of the change flags that operation
            // 2 requires. For example, InDepot is allowed, but InDepot | CheckedOut is not.
            case 6:
                {
                    PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                    bool flag = false;
                    if ((fileStatus & (PerforceSourceControl.FileStatus.LocalOnly | PerforceSourceControl.FileStatus.InDepot)) != 0 && (fileStatus & (PerforceSourceControl.FileStatus.Modified | PerforceSourceControl.FileStatus.Added | PerforceSourceControl.FileStatus.Deleted | PerforceSourceControl.FileStatus.CheckedOut | PerforceSourceControl.FileStatus.Locked | PerforceSourceControl.FileStatus.MovedFrom | PerforceSourceControl.FileStatus.MovedTo)) == 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
            // Operation 8 uses the same flag test as operation 9 but is refused for any multiple
            // selection.
            case 7:
                {
                    bool flag = false;
                    if (!in_bMultiSelection)
                    {
                        PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                        if ((fileStatus & (PerforceSourceControl.FileStatus.LocalOnly | PerforceSourceControl.FileStatus.InDepot | PerforceSourceControl.FileStatus.Modified | PerforceSourceControl.FileStatus.MovedFrom)) != 0 && (fileStatus & (PerforceSourceControl.FileStatus.Added | PerforceSourceControl.FileStatus.Deleted | PerforceSourceControl.FileStatus.Locked)) == 0)
                        {
                            flag = true;
                        }
                    }
                    result = flag;
                    break;
                }
            // Operation 9 needs LocalOnly, InDepot, Modified or MovedFrom, and none of Added,
            // Deleted or Locked. It is also allowed for multiple selections.
            case 8:
                {
                    PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                    bool flag = false;
                    if ((fileStatus & (PerforceSourceControl.FileStatus.LocalOnly | PerforceSourceControl.FileStatus.InDepot | PerforceSourceControl.FileStatus.Modified | PerforceSourceControl.FileStatus.MovedFrom)) != 0 && (fileStatus & (PerforceSourceControl.FileStatus.Added | PerforceSourceControl.FileStatus.Deleted | PerforceSourceControl.FileStatus.Locked)) == 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
            // Operation 10 is always allowed for a directory. A file needs at least one listed
            // change flag, and MovedTo alone is not in that list, so it does not qualify.
            case 9:
                {
                    if (isDirectory == 0)
                    {
                        PerforceSourceControl.FileStatus fileStatus = *in_rFileStatus;
                        result = (fileStatus & (PerforceSourceControl.FileStatus.Modified | PerforceSourceControl.FileStatus.Added | PerforceSourceControl.FileStatus.Deleted | PerforceSourceControl.FileStatus.CheckedOut | PerforceSourceControl.FileStatus.Locked | PerforceSourceControl.FileStatus.MovedFrom)) != 0;
                    }
                    else
                    {
                        result = true;
                    }
                    break;
                }
            // Operation 11 is for a single selection only and needs CheckedOutByOther.
            case 10:
                {
                    bool flag = false;
                    if (!in_bMultiSelection && (*in_rFileStatus & PerforceSourceControl.FileStatus.CheckedOutByOther) != 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
            // Operations 12 and 13 share one rule: a single selection whose status includes
            // InDepot.
            case 11:
                {
                    bool flag = false;
                    if (!in_bMultiSelection && (*in_rFileStatus & PerforceSourceControl.FileStatus.InDepot) != 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
            case 12:
                {
                    bool flag = false;
                    if (!in_bMultiSelection && (*in_rFileStatus & PerforceSourceControl.FileStatus.InDepot) != 0)
                    {
                        flag = true;
                    }
                    result = flag;
                    break;
                }
        }
        return result;
    }

    /// <summary>
    /// Registers arq through _atexit_m by passing its address as a function pointer.
    /// </summary>
    internal static unsafe void RegisterAppAtExit()
    {
        _atexit_m(&arq);
    }

    /// <summary>
    /// Hands the app object to ays, viewed as its CWinApp base.
    /// </summary>
    internal static unsafe void DestroyApp(CG2RalbetroPerforcePluginApp* p)
    {
        ays((CWinApp*)p);
    }

    /// <summary>
    /// Calls ayr and returns 1 whatever ayr returns.
    /// </summary>
    internal static unsafe int ExitAppInstance(CG2RalbetroPerforcePluginApp* p)
    {
        ayr((CWinApp*)p);
        return 1;
    }

    /// <summary>
    /// Returns the fixed value 5000 for any app object passed in.
    /// </summary>
    internal static unsafe uint GetAppDefaultValue(CWinApp* p)
    {
        return 5000u;
    }

    internal static unsafe void* GetAppDefaultPointer(CWinApp* p)
    {
        return null;
    }

    internal static unsafe uint GetAppZeroValue(CWinApp* p)
    {
        return 0u;
    }

    /// <summary>
    /// Calls RawDllMain with reason 1 and null handle and reserved arguments while the object is
    /// constructed, then returns p unchanged. DetachRawDllMain makes the matching reason-0 call.
    /// </summary>
    internal static unsafe PostRawDllMain* ConstructPostRawDllMain(PostRawDllMain* p)
    {
        RawDllMain(null, 1u, null);
        return p;
    }

    internal static unsafe void DetachRawDllMain()
    {
        RawDllMain(null, 0u, null);
    }

    /// <summary>
    /// True when __native_dllmain_reason holds uint.MaxValue, or when it holds any value other than
    /// 1 or 0. For example, 2 gives true and 1 gives false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsOutsideDllMainAttachDetach()
    {
        int obj;
        if (__native_dllmain_reason != uint.MaxValue)
        {
            obj = 1;
        }
        else
        {
            obj = 0;
        }
        // obj is 0 only for uint.MaxValue, which returns true at once without the later tests.
        if ((byte)obj == 0)
        {
            return true;
        }
        int obj2;
        // 1 and 0 are the reasons that ConstructPostRawDllMain and DetachRawDllMain pass to
        // RawDllMain.
        if ((byte)(__native_dllmain_reason == 1 ? 1 : 0) == 0 && (byte)(__native_dllmain_reason == 0 ? 1 : 0) == 0)
        {
            obj2 = 1;
        }
        else
        {
            obj2 = 0;
        }
        return (byte)obj2 != 0;
    }

    /// <summary>
    /// Wraps both the original load failure and the one raised while cleaning up after it, so
    /// neither is lost.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// Keeps innerException as the cause, so the message from the string holder appears with the
    /// original failure attached.
    /// </summary>
    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds handler to the module uninitializer. InitializeUninitializer uses this to hook
    /// DomainUnload.
    /// </summary>
    internal static void RegisterModuleUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Passes a boxed int.MaxValue to GC.KeepAlive and returns 0. The cookie argument is not read.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True in two cases: asv() holds and abk is false, or asw() holds, abn is false and
    /// __native_startup_state is still __uninitialized. ExitCallback clears abk and abn and can
    /// reset the startup state, which can make this true again.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsInitializationNeeded()
    {
        int obj;
        if ((asv() && !abk) || (asw() && !abn && __native_startup_state == __enative_startup_state.__uninitialized))
        {
            obj = 1;
        }
        else
        {
            obj = 0;
        }
        return (byte)obj != 0;
    }

    /// <summary>
    /// Returns the current value of abm and changes nothing.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetDefaultDomainFlag()
    {
        return abm;
    }

    /// <summary>
    /// With isInitialized at 0, every later DomainUnload call returns without doing anything.
    /// </summary>
    internal static void ResetIsInitialized()
    {
        isInitialized = 0;
    }

    /// <summary>
    /// Clearing isUninitialized lets the next DomainUnload win the Interlocked.Exchange again, as
    /// long as isInitialized is nonzero.
    /// </summary>
    internal static void ResetIsUninitialized()
    {
        isUninitialized = 0;
    }

    internal static void ResetInitFlag()
    {
        initFlag = false;
    }

    /// <summary>
    /// Puts initProgressA back to Uninitialized. Each of the other trackers has its own reset
    /// method and is left unchanged here.
    /// </summary>
    internal static void ResetInitProgressA()
    {
        initProgressA = Progress.State.Uninitialized;
    }

    internal static void ResetInitProgressC()
    {
        initProgressC = Progress.State.Uninitialized;
    }

    internal static void ResetInitProgressD()
    {
        initProgressD = Progress.State.Uninitialized;
    }

    internal static void ResetInitProgressB()
    {
        initProgressB = Progress.State.Uninitialized;
    }

    /// <summary>
    /// Stores the default-domain failure message in the holder at p before calling asz, so that
    /// text is what GetStringHolder returns if a failure is reported after this point.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void InitializeDefaultDomain(LanguageSupport* p)
    {
        SetStringHolder((ff*)p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        asz();
    }

    /// <summary>
    /// Sets its own failure message first, then hooks DomainUnload to the module uninitializer.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void InitializeUninitializer(LanguageSupport* p)
    {
        SetStringHolder((ff*)p, "The C++ module failed to load during registration for the unload events.\n");
        RegisterModuleUninitializer(new EventHandler(DomainUnload));
    }

    /// <summary>
    /// Forwards to _app_exit_callback. DomainUnload and CleanupAfterFailure both call it between
    /// their abo decrement and the atq check.
    /// </summary>
    [SecurityCritical]
    internal static void AppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// Runs _exit_callback, then clears abk and abn. _cexit and the reset of __native_startup_state
    /// happen only while abr is set, and abr is cleared at once so they cannot repeat. Returns 0 in
    /// every case.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int ExitCallback(void* cookie)
    {
        _exit_callback();
        abk = false;
        if (abr)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            abr = false;
        }
        abn = false;
        return 0;
    }

    /// <summary>
    /// Does nothing while isInitialized is 0, and Interlocked.Exchange lets only the first caller
    /// that finds isUninitialized at 0 go on, so the steps below run at most once per reset.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void DomainUnload(object source, System.EventArgs arguments)
    {
        if (isInitialized != 0 && Interlocked.Exchange(ref isUninitialized, 1) == 0)
        {
            // abo is decremented before AppExitCallback, but atq runs after it and only for the
            // caller that brought abo to 0. With abo at 1 the count reaches 0 and atq runs; with
            // abo at 2 it drops to 1 and atq is skipped.
            bool num = Interlocked.Decrement(ref abo) == 0;
            AppExitCallback();
            if (num)
            {
                atq();
            }
        }
    }

    /// <summary>
    /// Undoes the abo increment from InitializeLanguageSupport in the same order as DomainUnload:
    /// decrement, AppExitCallback, then atq if the count reached 0.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void CleanupAfterFailure(LanguageSupport* p, Exception innerException)
    {
        try
        {
            bool flag = Interlocked.Decrement(ref abo) == 0;
            AppExitCallback();
            if (flag)
            {
                atq();
            }
        }
        catch (Exception nestedException)
        {
            // A failure during cleanup is thrown together with the original load failure, so the
            // caller sees both. A throw that is not an Exception is wrapped with a null nested
            // exception.
            ThrowNestedModuleLoadException(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    /// <summary>
    /// Makes the object's first eight bytes the message holder. It must run before any
    /// SetStringHolder or GetStringHolder on the same p, and DestructLanguageSupport frees the
    /// holder.
    /// </summary>
    [SecurityCritical]
    internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* p)
    {
        AllocStringHolder((ff*)p);
        return p;
    }

    /// <summary>
    /// Frees the holder made by ConstructLanguageSupport. After this, reading or setting the
    /// message on the same p fails.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void DestructLanguageSupport(LanguageSupport* p)
    {
        FreeStringHolder((ff*)p);
    }

    /// <summary>
    /// Sets a generic failure message, counts this module in abo, then runs atn. If anything
    /// throws, the increment is undone through CleanupAfterFailure only if it happened, and a
    /// ModuleLoadException carrying the holder's current message is thrown.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void InitializeLanguageSupport(LanguageSupport* p)
    {
        bool flag = false;
        // Marks the following try as a constrained execution region, so the runtime prepares its
        // catch and finally handlers before the try is entered.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetStringHolder((ff*)p, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The try is empty so that the increment and flag = true sit in a finally block, which
            // a thread abort does not interrupt. Both therefore happen or neither does, and the
            // catch can tell from flag whether abo must be decremented.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref abo);
                flag = true;
            }
            // atn runs after the count is taken. Any SetStringHolder call on p during atn replaces
            // the message the catch blocks report.
            atn(p);
        }
        catch (Exception innerException)
        {
            if (flag)
            {
                CleanupAfterFailure(p, innerException);
            }
            // GetStringHolder returns the last text stored, so the reported message names the last
            // stage that set one.
            ThrowModuleLoadException(GetStringHolder((ff*)p), innerException);
        }
        catch
        {
            if (flag)
            {
                CleanupAfterFailure(p, null);
            }
            ThrowModuleLoadException(GetStringHolder((ff*)p), null);
        }
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and writes its IntPtr value into the first eight
    /// bytes at p. SetStringHolder and GetStringHolder read the handle back from that slot.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe ff* AllocStringHolder(ff* p)
    {
        System.IntPtr intPtr = (System.IntPtr)GCHandle.Alloc(null);
        *(long*)p = (long)intPtr;
        return p;
    }

    /// <summary>
    /// Frees the handle and zeros the slot. A second call, or Set or Get afterwards, converts
    /// IntPtr.Zero to a GCHandle, and that conversion throws InvalidOperationException.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void FreeStringHolder(ff* p)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)p);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(long*)p = 0;
    }

    /// <summary>
    /// Replaces the handle's target with t and returns p. The previous string is released to the
    /// garbage collector.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ff* SetStringHolder(ff* p, string t)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)p);
        GCHandle gCHandle = (GCHandle)intPtr;
        gCHandle.Target = t;
        return p;
    }

    /// <summary>
    /// Casts the handle's target back to string. The result is null when nothing has been set since
    /// AllocStringHolder.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string GetStringHolder(ff* p)
    {
        System.IntPtr intPtr = new System.IntPtr(*(long*)p);
        GCHandle gCHandle = (GCHandle)intPtr;
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Returns null when lockHandle is null. Otherwise it rebuilds the GCHandle from the stored
    /// pointer and returns it boxed as a ValueType.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType GetLockHandle()
    {
        if (lockHandle != null)
        {
            System.IntPtr intPtr = new System.IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(intPtr);
        }
        return null;
    }

    /// <summary>
    /// Clears lockHandle before passing value to aud.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void SetLockObject(object value)
    {
        lockHandle = null;
        aud(value);
    }

    /// <summary>
    /// True exactly when aue() returns a non-null object.
    /// </summary>
    [SecuritySafeCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsLockCreated()
    {
        int obj;
        if (aue() == null)
        {
            obj = 0;
        }
        else
        {
            obj = 1;
        }
        return (byte)obj != 0;
    }

    /// <summary>
    /// Creates the lock object on first use and restarts the count at 0, so the first reference
    /// always leaves lockRefCount at 1. Two calls on a fresh module leave it at 2.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void AddLockReference()
    {
        if (!IsLockCreated())
        {
            SetLockObject(new object());
            lockRefCount = 0;
        }
        lockRefCount++;
    }

    /// <summary>
    /// Drops one reference, and the call that reaches 0 runs auf. A call made while the count is
    /// already 0 takes it to -1 and skips auf.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void RemoveLockReference()
    {
        lockRefCount--;
        if (lockRefCount == 0)
        {
            auf();
        }
    }

    /// <summary>
    /// Enters the monitor on the object aue returns. Monitor.Enter throws ArgumentNullException if
    /// no lock object exists, so this belongs after AcquireLock.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        Monitor.Enter(aue());
    }

    /// <summary>
    /// Must be called by the thread that entered through EnterLock. Monitor.Exit throws
    /// SynchronizationLockException otherwise.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLock()
    {
        Monitor.Exit(aue());
    }

    /// <summary>
    /// Enters only if the lock object exists and reports whether it did, so a true result must be
    /// paired with TryExitLock or ExitLock.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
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
    /// Exits only if the lock object exists and reports whether it did.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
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
    /// Adds a reference, creating the lock if needed, and reports whether the lock now exists. Both
    /// at-exit setup methods act only when this is true.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLock()
    {
        AddLockReference();
        return IsLockCreated();
    }

    /// <summary>
    /// Drops the reference that AcquireLock added. The last release runs auf through
    /// RemoveLockReference.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        RemoveLockReference();
    }

    /// <summary>
    /// Builds the at-exit list once a lock reference is held: a 256-byte unmanaged block with room
    /// for 32 eight-byte function pointers. Returns 1 on success and 0 when AcquireLock reports no
    /// lock.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        if (AcquireLock() == flag)
        {
            System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            // Only the encoded pointer is kept. abz and aca start equal, which marks the list as
            // empty.
            abz = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            aca = abz;
            // aby counts entries, not bytes: 256 bytes divided by 8 bytes per pointer is 32.
            aby = 32;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Does the same setup for the app-domain fields, but returns 1 even when AcquireLock is false,
    /// and in that case the fields keep their earlier values.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        bool flag = true;
        if (AcquireLock() == flag)
        {
            System.IntPtr intPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }

    /// <summary>
    /// Uses the module that defines ThisModule, so tokens are resolved against this assembly's
    /// module and no other.
    /// </summary>
    [DebuggerStepThrough]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// Treats methodToken's value as a method metadata token of this module, resolves it, and
    /// returns the native entry point from GetFunctionPointer. A value that is not such a token
    /// makes ResolveMethodHandle throw.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // (int)(nint) keeps the low 32 bits of the pointer-sized value, which is the width of a
        // metadata token.
        System.IntPtr intPtr = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
        return (delegate*<void*>)intPtr.ToPointer();
    }
}
