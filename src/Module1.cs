/*
 * Provides static helpers for a module that mixes native and managed code. StartModule counts
 * loaded app domains and starts each one; OnDomainUnload, or UndoFailedStart after a failed start,
 * lowers that count and tears down the last domain. Several native-layout slots hold a GC handle
 * in their first 4 bytes. For the module, the handle's target is the current load-error message;
 * for the library and playlist roots, it is a managed object. A reference-counted lock object
 * guards the managed exit lists built by the _initatexit functions. Most other members are thin
 * casts that forward wx string, list and event objects to their base routines, plus fixed-offset
 * field accessors and small text utilities.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Diagnostics;

namespace iCopyBot
{
    internal partial class Module1
    {
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool IsSafeForManagedCode()
        {
            // uint.MaxValue marks a reason that was never set; in that state, and whenever the
            // vcclrit reason is set, this reports true.
            if (__native_dllmain_reason == uint.MaxValue)
            {
                // With the reason never set, the check stops here and reports true.
                return true;
            }
            if (__native_vcclrit_reason != uint.MaxValue)
            {
                return true;
            }
            // Reached only when the dllmain reason is set and the vcclrit reason is not; the
            // result is false just for reason values 0 and 1, and true for any other value.
            return !(__native_dllmain_reason == 1U || __native_dllmain_reason == 0U);
        }
        
        /// <summary>
        /// Ignores cookie and always returns 0; the KeepAlive call on a constant has no lasting
        /// effect.
        /// </summary>
        internal static unsafe int DoNothing(void* cookie)
        {
            GC.KeepAlive(int.MaxValue);
            return 0;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool DefaultDomainNeedsInitialization()
        {
            // True when a per-process part exists but has not started, or when a native part
            // exists, has not started, and the native startup state is still uninitialized. For
            // example, with no per-process part, a native part not yet started and the state
            // uninitialized, the result is true.
            return HasPerProcessPart() && !processPartStarted || HasNativePart() && !nativePartStarted && __native_startup_state == __enative_startup_state.__uninitialized;
        }
        
        internal static unsafe void InitializeDomainStarted()
        {
            // Together with the next two initializers, this resets one of the domain flags that
            // StartModule and OnDomainUnload consult.
            domainStarted = 0u;
        }
        
        internal static unsafe void InitializeDomainTornDown()
        {
            domainTornDown = 0;
        }
        
        internal static unsafe void InitializeIsDefaultDomain()
        {
            isDefaultDomain = false;
        }
        
        internal static unsafe void dlk()
        {
            // Each of these four methods sets a different field to Progress.State.Indeterminate;
            // the methods have no other effect.
            ph = Progress.State.Indeterminate;
        }
        
        internal static unsafe void dll()
        {
            pc = Progress.State.Indeterminate;
        }
        
        internal static unsafe void dlm()
        {
            pk = Progress.State.Indeterminate;
        }
        
        internal static unsafe void dln()
        {
            ov = Progress.State.Indeterminate;
        }
        
        internal static unsafe void InitializeDefaultDomain(LanguageSupport* c)
        {
            // The message is stored before the work starts, so that GetHandleTarget returns this
            // text if StartNativeAndProcessParts throws.
            SetHandleTarget((_GCHandle_*)c, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
            StartNativeAndProcessParts();
        }
        
        [DebuggerStepThrough]
        internal static unsafe void RegisterForUnload(LanguageSupport* c)
        {
            // Sets the failure text for this step first; OnDomainUnload is then registered so the
            // domain's exit work and the count decrement run when it unloads.
            SetHandleTarget((_GCHandle_*)c, "The C++ module failed to load during registration for the unload events.\n");
            RegisterUnloadHandler(new EventHandler(OnDomainUnload));
        }
        
        internal static void RunDomainExitList()
        {
            // Runs the app-domain exit callbacks; UndoFailedStart uses this to unwind a domain
            // that never finished starting.
            _app_exit_callback();
        }
        
        internal static unsafe int UninitializeDefaultDomain(void* cookie)
        {
            // The exit callbacks run before any state is reset, so they still see the parts as
            // started.
            _exit_callback();
            processPartStarted = false;
            // Only the call that started the native part here runs _cexit and returns the startup
            // state to uninitialized. nativePartStarted is cleared in either case.
            if (nativeStartedHere)
            {
                _cexit();
                __native_startup_state = __enative_startup_state.__uninitialized;
                nativeStartedHere = false;
            }
            nativePartStarted = false;
            return 0;
        }
        
        [PrePrepareMethod]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal static unsafe void OnDomainUnload(object source, EventArgs arguments)
        {
            // Does nothing for a domain that never set domainStarted.
            if (domainStarted != 0U)
            {
                // Exchange sets domainTornDown to 1 and returns the old value, so only the first
                // unload notification for this domain gets past this check.
                if (Interlocked.Exchange(ref domainTornDown, 1) == 0)
                {
                    // The count is lowered before the exit callbacks run. The domain that brings
                    // it to 0 also calls UninitializeLastDomain, and only after its own exit list
                    // has finished.
                    bool lastDomain = Interlocked.Decrement(ref loadedDomains) == 0;
                    _app_exit_callback();
                    if (lastDomain)
                    {
                        UninitializeLastDomain();
                    }
                }
            }
        }
        
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [DebuggerStepThrough]
        internal static unsafe void UndoFailedStart(LanguageSupport* c, Exception innerException)
        {
            try
            {
                // Repeats the teardown that OnDomainUnload performs, without its domainStarted and
                // domainTornDown checks, because the domain was counted but never finished
                // starting.
                bool lastDomain = Interlocked.Decrement(ref loadedDomains) == 0;
                RunDomainExitList();
                if (lastDomain)
                {
                    UninitializeLastDomain();
                }
            }
            catch (Exception obj)
            {
                // A failure during cleanup is reported together with the original start exception,
                // so neither one is lost.
                ThrowUndoLoadError(innerException, obj);
            }
            catch
            {
                // This catch takes thrown objects that are not System.Exception; the cleanup error
                // is then passed as null.
                ThrowUndoLoadError(innerException, null);
            }
        }
        
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [DebuggerStepThrough]
        internal static unsafe void StartModule(LanguageSupport* c)
        {
            // Stays false until the increment has certainly run, so a failure before that point
            // does not lower a count that was never raised.
            bool domainCounted = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                SetHandleTarget((_GCHandle_*)c, "The C++ module failed to load.\n");
                RuntimeHelpers.PrepareConstrainedRegions();
                // The increment sits in a finally of a constrained region so it cannot be
                // interrupted part way. domainCounted then tells the catch whether the count must
                // be undone.
                try
                {
                }
                finally
                {
                    Interlocked.Increment(ref loadedDomains);
                    domainCounted = true;
                }
                // Any exception from StartDomain reaches the catches below with domainCounted
                // already true.
                StartDomain(c);
            }
            catch (Exception obj)
            {
                if (domainCounted)
                {
                    UndoFailedStart(c, obj);
                }
                // Rethrows using the message stored in the handle by the most recent
                // SetHandleTarget call, so the error names the step that failed.
                ThrowLoadError(GetHandleTarget((_GCHandle_*)c), obj);
            }
            catch
            {
                if (domainCounted)
                {
                    // Same unwinding as the catch above, for thrown objects that are not
                    // System.Exception; no inner exception is available to pass on.
                    UndoFailedStart(c, null);
                }
                ThrowLoadError(GetHandleTarget((_GCHandle_*)c), null);
            }
        }
        
        internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* c)
        {
            // The slot must get its handle here before SetHandleTarget or GetHandleTarget is used
            // on it. DestroyLanguageSupport releases it.
            AllocHandle((_GCHandle_*)c);
            return c;
        }
        
        internal static unsafe void DestroyLanguageSupport(LanguageSupport* c)
        {
            FreeHandle((_GCHandle_*)c);
        }
        
        [DebuggerStepThrough]
        internal static unsafe _GCHandle_* AllocHandle(_GCHandle_* c)
        {
            // Allocates a normal handle with no target; SetHandleTarget later stores the
            // current message in it. The handle value is stored in the first 4 bytes, which
            // assumes a 32-bit process.
            IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
            *(int*)c = (int)intPtr.ToPointer();
            return c;
        }
        
        [DebuggerStepThrough]
        internal static unsafe void FreeHandle(_GCHandle_* c)
        {
            // Rebuilds the GCHandle from the 32-bit value saved by AllocHandle, frees it, and then
            // writes 0 back to the slot.
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            gchandle.Free();
            *(int*)c = 0;
        }
        
        [DebuggerStepThrough]
        internal static unsafe _GCHandle_* SetHandleTarget(_GCHandle_* c, string t)
        {
            // Replaces the handle's target with the message without allocating a new handle; c is
            // returned so calls can be chained.
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            gchandle.Target = t;
            return c;
        }
        
        internal static unsafe string GetHandleTarget(_GCHandle_* c)
        {
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            // Returns null if no message has been stored since AllocHandle, because the handle was
            // allocated with a null target.
            return (string)gchandle.Target;
        }
        
        [DebuggerStepThrough]
        internal static unsafe ValueType GetLockHandle()
        {
            // The return type is ValueType so that a missing lock handle can be reported as null
            // rather than as a default GCHandle.
            if (lockHandle != null)
            {
                return GCHandle.FromIntPtr(new IntPtr(lockHandle));
            }
            return null;
        }
        
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool LockExists()
        {
            // The lock is considered present exactly when GetLockObject returns a non-null object.
            return GetLockObject() != null;
        }
        
        [DebuggerStepThrough]
        internal static unsafe void AddLockReference()
        {
            // The first caller creates the lock object and resets the count to 0; every call,
            // including the first, adds one reference that ReleaseLockReference releases.
            if (!LockExists())
            {
                object obj = new object();
                // lockHandle is cleared before the new object is stored, so GetLockHandle reports
                // null until SetLockObject replaces it.
                lockHandle = null;
                SetLockObject(obj);
                // The count is reset only when a new lock object is created, so references taken
                // before do not carry over to it.
                lockReferences = 0;
            }
            lockReferences++;
        }
        
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool EnterLock()
        {
            // Returns false without blocking when no lock object exists. Callers should call
            // ExitLock only after EnterLock returned true.
            bool result = false;
            if (LockExists())
            {
                Monitor.Enter(GetLockObject());
                result = true;
            }
            return result;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        [DebuggerStepThrough]
        internal static bool ExitLock()
        {
            bool result = false;
            if (LockExists())
            {
                // Monitor.Exit throws SynchronizationLockException if the calling thread does not
                // hold the monitor, so the calls must stay paired with EnterLock.
                Monitor.Exit(GetLockObject());
                result = true;
            }
            return result;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        [DebuggerStepThrough]
        internal static bool InitializeLock()
        {
            // Every successful call adds one reference, which a later ReleaseLockReference must
            // balance.
            AddLockReference();
            return LockExists();
        }
        
        [DebuggerStepThrough]
        internal static void ReleaseLockReference()
        {
            lockReferences--;
            // Once the last reference is released, FreeLockHandle runs.
            if (lockReferences == 0)
            {
                FreeLockHandle();
            }
        }
        
        [DebuggerStepThrough]
        internal static unsafe int _initatexit_m()
        {
            int result = 0;
            if (InitializeLock())
            {
                // 128 bytes at 4 bytes per entry gives room for 32 entries, which is the size
                // recorded next. Begin and end hold the same encoded pointer, which marks the list
                // as empty.
                __onexitend_m = __onexitbegin_m = _encode_pointer(Marshal.AllocHGlobal(128).ToPointer());
                __exit_list_size = 32U;
                // Returns 1 only when the lock could be set up; otherwise 0, and the list pointers
                // and size are left unchanged.
                result = 1;
            }
            return result;
        }
        
        [DebuggerStepThrough]
        internal static unsafe int _initatexit_app_domain()
        {
            if (InitializeLock())
            {
                // Builds the same 32-entry empty list as _initatexit_m, for the app-domain exit
                // list.
                __onexitend_app_domain = __onexitbegin_app_domain = _encode_pointer(Marshal.AllocHGlobal(128).ToPointer());
                __exit_list_size_app_domain = 32U;
            }
            // Unlike _initatexit_m, this returns 1 even when the lock could not be initialized.
            return 1;
        }
        
        [DebuggerStepThrough]
        internal static ModuleHandle ThisModuleHandle()
        {
            // Takes the module that defines ThisModule; FunctionFromToken resolves tokens against
            // it.
            return typeof(ThisModule).Module.ModuleHandle;
        }
        
        [DebuggerStepThrough]
        internal static unsafe delegate*<void*> FunctionFromToken(delegate*<void*> methodToken)
        {
            // Reads the pointer value as a metadata method token, resolves it within this module,
            // and returns the method's native entry point. For example, a token value passed as a
            // pointer yields the callable address of that method.
            return (delegate*<void*>)ThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer().ToPointer();
        }
        
        internal static unsafe uint wxStrlen(char* s)
        {
            char* end;
            uint length;
            if (s != null)
            {
                end = s;
                // An empty string skips the scan, so end stays equal to s and the length is 0.
                if (*s != 0)
                {
                    do
                    {
                        end++;
                    }
                    while (*end != 0);
                }
                // The distance is the count of 2-byte units before the terminator; a null pointer
                // counts as length 0.
                length = (uint)(end - s);
            }
            else
            {
                length = 0U;
            }
            return length;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool UniCharEquals(wxUniChar* e, [MarshalAs(UnmanagedType.U2)] char c)
        {
            // Reads the first 4 bytes of the wxUniChar as an int and compares it with the char
            // value widened to int.
            return *(int*)e == c;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool StringIsEmpty(wxString* c)
        {
            // This group of wrappers reads the wxString at the same address as a std.wstring and
            // forwards to the wide-string routines.
            return WideIsEmpty((std.wstring*)c);
        }
        
        internal static unsafe void StringClear(wxString* c)
        {
            WideClear((std.wstring*)c);
        }
        
        internal static unsafe wxUniChar* StringCharAt(wxString* c, wxUniChar* e, uint n)
        {
            // The character is written into the caller-supplied e, which is returned, so the
            // caller owns that storage.
            StringGetChar(c, e, n);
            return e;
        }
        
        internal static unsafe char* StringChars(wxString* c)
        {
            return WideChars((std.wstring*)c);
        }
        
        internal static unsafe wxString* StringAssign(wxString* c, wxString* stringSrc)
        {
            // Assigning a string to itself is skipped, so the content is never read while it is
            // being overwritten.
            if (c != stringSrc)
            {
                WideAssign((std.wstring*)c, (std.wstring*)stringSrc);
            }
            return c;
        }
        
        internal static unsafe wxString* StringAssign(wxString* c, char* pwz)
        {
            // A null source clears the string rather than being read.
            if (pwz != null)
            {
                WideAssign((std.wstring*)c, pwz);
            }
            else
            {
                StringClear(c);
            }
            return c;
        }
        
        internal static unsafe uint StringLength(wxString* c)
        {
            return WideLength((std.wstring*)c);
        }
        
        internal static unsafe wxString* StringAppend(wxString* c, wxString* s)
        {
            // Appends s to c in place and returns c, so calls can be chained.
            WideAppend((std.wstring*)c, (std.wstring*)s);
            return c;
        }
        
        internal static unsafe void DestroyNonRttiObject(wxString.__non_rtti_object* c)
        {
            // The object is released as a scoped wide-char buffer, the layout this cast assumes.
            ReleaseWCharBuffer((wxScopedWCharBuffer*)c);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool StringEquals(wxString* y, char* x)
        {
            // A comparison result of 0 means the contents are equal.
            return 0 == StringCompare(y, x);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool StringDiffers(wxString* s1, wxString* s2)
        {
            // Strings of different lengths count as unequal without the content comparison; the
            // StringEquals overload for two strings uses the same shortcut.
            return WideLength((std.wstring*)s1) != WideLength((std.wstring*)s2) || 0 != StringCompare(s1, s2);
        }
        
        internal static unsafe char* wxStrcpy(char* dest, wxString* src)
        {
            // The copy includes the terminator, so dest needs room for StringLength(src) + 1
            // units. The loop stops only at that terminator.
            char* from = WideChars((std.wstring*)src);
            char* to = dest;
            char ch;
            do
            {
                ch = *from;
                *to = ch;
                from++;
                to++;
            }
            while (ch != 0);
            return dest;
        }
        
        internal static unsafe char* wxStrncpy(char* dest, wxString* src, uint n)
        {
            char* pszCopy = WideChars((std.wstring*)src);
            // With wcsncpy, a source shorter than n is padded with zeros. A source of n or more
            // units is not terminated within dest.
            return wcsncpy(dest, pszCopy, n);
        }
        
        internal static unsafe wxArrayString* ConstructArrayString(wxArrayString* c)
        {
            // Initializes the array with false as the flag argument.
            InitArrayString(c, false);
            return c;
        }
        
        internal static unsafe void DestroyObjectListNode(wxObjectListNode* c)
        {
            // Each list and node destroy wrapper casts its pointer to the matching base type and
            // runs the base destructor, which relies on the base part being at offset 0.
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyObjectList(wxObjectList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyStringListNode(wxStringListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyStringListBase(wxStringListBase* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyStringList(wxStringList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyArrayInt(wxArrayInt* c)
        {
            DestroyBaseArrayInt((wxBaseArrayInt*)c);
        }
        
        internal static unsafe wxString* wxGetTranslation(wxString* str, wxString* domain)
        {
            wxTranslations* translations = CurrentTranslations();
            if (translations != null)
            {
                // Translates through the current translations object when one exists.
                return TranslateString(translations, str, domain);
            }
            // Without a translations object, the fallback string from UntranslatedString is
            // returned.
            return UntranslatedString(str);
        }
        
        internal static unsafe void DestroyFile(wxFile* c)
        {
            // Destroying the file object closes it.
            CloseFile(c);
        }
        
        internal static unsafe void DestroyPointListNode(wxwxPointListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyPointList(wxPointList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyGDIImageHandlerListNode(wxwxGDIImageHandlerListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyGDIImageHandlerList(wxGDIImageHandlerList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyVariantListNode(wxwxVariantListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyVariantList(wxVariantList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyAnyListNode(wxwxAnyListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyAnyList(wxAnyList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyNotifyEvent(wxNotifyEvent* c)
        {
            // Each event destroy wrapper casts to wxCommandEvent, relying on that base part being
            // at offset 0, and runs its destructor.
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyScrollEvent(wxScrollEvent* c)
        {
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyChildFocusEvent(wxChildFocusEvent* c)
        {
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyWindowCreateEvent(wxWindowCreateEvent* c)
        {
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyWindowDestroyEvent(wxWindowDestroyEvent* c)
        {
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyClipboardTextEvent(wxClipboardTextEvent* c)
        {
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyContextMenuEvent(wxContextMenuEvent* c)
        {
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyWindowListNode(wxWindowListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyWindowList(wxWindowList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyWindowModalDialogEvent(wxWindowModalDialogEvent* c)
        {
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyLogNull(wxLogNull* c)
        {
            // The first byte of the object holds the logging flag that is restored when the object
            // is destroyed; any nonzero value means enabled.
            bool bState = *(byte*)c != 0;
            // When no owning thread is recorded, or the caller is that thread, the flag is stored
            // locally; otherwise EnableThreadLogging applies it.
            if (mainThreadId == 0U || CurrentThreadId() == mainThreadId)
            {
                loggingEnabled = bState;
                return;
            }
            EnableThreadLogging(bState);
        }
        
        internal static unsafe void DestroyZipEntryListNode(wxwxZipEntryList_Node* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyZipEntryList(wxZipEntryList_* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe int dub(C_ItemList* c)
        {
            // Returns the 32-bit value stored at byte offset 4 of the object.
            return *(int*)((byte*)c + 4);
        }
        
        internal static unsafe void InitializePhoneConnection()
        {
            // Registers DestroyPhoneConnection through _atexit_m, so no teardown is done here
            // directly.
            _atexit_m(&DestroyPhoneConnection);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool FileExists(CAmdConnection* c, wxString* filename)
        {
            // A negative size means the file was not found, so a file of size 0 still counts as
            // existing.
            return QueryFileSize(c, filename) >= 0;
        }
        
        internal static unsafe int GetFileSize(CAmdConnection* c, wxString* filename)
        {
            // Returns the QueryFileSize result unchanged, including any negative value for a
            // missing file.
            return QueryFileSize(c, filename);
        }
        
        internal static unsafe void DestroyScopedCharBuffer(wxScopedCharBuffer* c)
        {
            ReleaseCharBuffer(c);
        }
        
        internal static unsafe void DestroyScopedWCharBuffer(wxScopedWCharBuffer* c)
        {
            ReleaseWCharBuffer(c);
        }
        
        internal static unsafe void FreeConvertedBuffer(wxString.ConvertedBuffer* c)
        {
            // The buffer's first 4 bytes hold the heap pointer that is passed to free.
            free((void*)*(int*)c);
        }
        
        internal static unsafe void DestroyMBConvStrictUTF8(wxMBConvStrictUTF8* c)
        {
            DestroyMBConv((wxMBConv*)c);
        }
        
        internal static unsafe void DestroyMBConvUTF8(wxMBConvUTF8* c)
        {
            DestroyMBConv((wxMBConv*)c);
        }
        
        internal static unsafe wxArrayPtrVoid* ConstructArrayPtrVoid(wxArrayPtrVoid* c)
        {
            InitPointerArray((wxBaseArrayPtrVoid*)c);
            return c;
        }
        
        internal static unsafe void DestroyArrayPtrVoid(wxArrayPtrVoid* c)
        {
            FreePointerArray((wxBaseArrayPtrVoid*)c);
        }
        
        internal static unsafe void AddToArrayPtrVoid(wxArrayPtrVoid* c, void* lItem, uint nInsert)
        {
            // nInsert is forwarded to AddToPointerArray together with the item.
            AddToPointerArray((wxBaseArrayPtrVoid*)c, lItem, nInsert);
        }
        
        internal static unsafe int SendMessage(HWND__* hWnd, uint Msg, uint wParam, int lParam)
        {
            // Forwards to SendMessageW unchanged; lParam is declared as a 32-bit int here.
            return SendMessageW(hWnd, Msg, wParam, lParam);
        }
        
        internal static unsafe _Itdb_Track* GetSongTrack(Song* c)
        {
            // Reads the track pointer stored as a 32-bit value at byte offset 304 of the Song.
            return (_Itdb_Track*)*(int*)((byte*)c + 304);
        }
        
        internal static unsafe void SetSongFileName(Song* c, char* filename)
        {
            // The file name is a wxString stored at byte offset 268 of the Song, the same field
            // that GetSongFileName reads.
            wxString* field = (wxString*)((byte*)c + 268);
            if (filename != null)
            {
                WideAssign((std.wstring*)field, filename);
                return;
            }
            // A null file name clears the field, following the same rule as StringAssign.
            WideClear((std.wstring*)field);
        }
        
        internal static unsafe char* GetSongFileName(Song* c)
        {
            return StringBuffer((wxString*)((byte*)c + 268));
        }
        
        internal static unsafe void FreeHeapBlock(im* c)
        {
            // Frees the block only when the stored pointer is nonzero; the slot keeps its value
            // afterwards.
            int block = *(int*)c;
            if (block != 0)
            {
                free((void*)block);
            }
        }
        
        internal static unsafe void FreeHeapBlock(io* c)
        {
            int block = *(int*)c;
            if (block != 0)
            {
                free((void*)block);
            }
        }
        
        /// <summary>
        /// Converts the key to UTF-8 and hashes its bytes with a shift-and-fold loop. An empty key
        /// and a failed allocation both give 0.
        /// </summary>
        internal static unsafe uint HashKey(char* arKey)
        {
            char* keyEnd = arKey;
            if (*arKey != 0)
            {
                do
                {
                    keyEnd++;
                }
                while (*keyEnd != 0);
            }
            // Buffer size is three bytes per UTF-16 unit plus one for the terminator. This bounds
            // the UTF-8 output, because a BMP character needs at most 3 UTF-8 bytes and takes one
            // unit, while a surrogate pair takes two units and yields 4 bytes.
            uint size = (uint)(keyEnd - arKey) * 3U + 1U;
            sbyte* utf8 = (sbyte*)calloc(size, 1U);
            uint result;
            if (utf8 != null)
            {
                sbyte* next = utf8;
                // Code page 65001 is UTF-8, and a length of -1 makes the conversion read the key
                // up to its terminator. The output capacity is size-1, so the last byte from
                // calloc stays 0.
                WideCharToMultiByte(65001U, 0U, arKey, -1, utf8, (int)size - 1, 0, 0);
                sbyte* utf8End = utf8;
                if (*utf8 != 0)
                {
                    do
                    {
                        utf8End++;
                    }
                    while (*utf8End != 0);
                }
                // For the key "ab" the bytes are 97 and 98. After the first byte the hash is
                // 0*16+97 = 97; after the second it is 97*16+98 = 1650, which is the result.
                uint hash = 0U;
                if (utf8 < utf8End)
                {
                    do
                    {
                        // sbyte is sign-extended when cast to uint, so a byte of 0x80 or higher
                        // adds a value with its upper bits set.
                        hash = hash * 16U + (uint)*next;
                        next++;
                        // The mask keeps the top four bits.
                        uint topBits = hash & 4026531840U;
                        if (topBits != 0U)
                        {
                            // When any of the top four bits are set, they are folded into bits 4
                            // to 7 and then cleared, so the hash stays below 2^28 after each step.
                            hash ^= ((topBits >> 24) ^ topBits);
                        }
                    }
                    while (next < utf8End);
                }
                free(utf8);
                result = hash;
            }
            else
            {
                result = 0U;
            }
            return result;
        }
        
        internal static unsafe LibraryRoot* ConstructLibraryRoot(LibraryRoot* c, iTlibX.iTunesLibrary t)
        {
            // Allocates a new handle for the library object. Each such handle must later be
            // released once through DestroyLibraryRoot, or the object stays reachable.
            IntPtr intPtr = (IntPtr)GCHandle.Alloc(t);
            *(int*)c = (int)intPtr.ToPointer();
            return c;
        }
        
        [DebuggerStepThrough]
        internal static unsafe void DestroyLibraryRoot(LibraryRoot* c)
        {
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            gchandle.Free();
            *(int*)c = 0;
        }
        
        [DebuggerStepThrough]
        internal static unsafe LibraryRoot* AssignLibraryRoot(LibraryRoot* c, iTlibX.iTunesLibrary t)
        {
            // Replaces the target of the existing handle; no new handle is allocated and none is
            // freed.
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            gchandle.Target = t;
            return c;
        }
        
        internal static unsafe LibraryRoot* AssignLibraryRoot(LibraryRoot* c, LibraryRoot* r)
        {
            // Copies the library object referenced by r into c's own handle, so the two roots keep
            // separate handles that point to the same object.
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)r);
            iTlibX.iTunesLibrary t = (iTlibX.iTunesLibrary)gchandle.Target;
            GCHandle gchandle2 = (GCHandle)new IntPtr(*(int*)c);
            gchandle2.Target = t;
            return c;
        }
        
        internal static unsafe iTlibX.iTunesLibrary GetLibrary(LibraryRoot* c)
        {
            // GetLibrary and ToLibrary produce the same result from the stored handle.
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            return (iTlibX.iTunesLibrary)gchandle.Target;
        }
        
        internal static unsafe iTlibX.iTunesLibrary ToLibrary(LibraryRoot* c)
        {
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            return (iTlibX.iTunesLibrary)gchandle.Target;
        }
        
        [DebuggerStepThrough]
        internal static unsafe void DestroyPlaylistRoot(PlaylistRoot* c)
        {
            // Frees the handle and writes 0 back to the slot, as DestroyLibraryRoot does for
            // library roots.
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            gchandle.Free();
            *(int*)c = 0;
        }
        
        [DebuggerStepThrough]
        internal static unsafe PlaylistRoot* AssignPlaylistRoot(PlaylistRoot* c, iTlibX.Playlist t)
        {
            // Replaces the playlist referenced by the existing handle.
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            gchandle.Target = t;
            return c;
        }
        
        internal static unsafe iTlibX.Playlist GetPlaylist(PlaylistRoot* c)
        {
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            return (iTlibX.Playlist)gchandle.Target;
        }
        
        internal static unsafe iTlibX.Playlist ToPlaylist(PlaylistRoot* c)
        {
            GCHandle gchandle = (GCHandle)new IntPtr(*(int*)c);
            return (iTlibX.Playlist)gchandle.Target;
        }
        
        internal static unsafe int StringFind(wxString* c, wxString* sub)
        {
            // The search starts at position 0 of c.
            uint position = WideFind((std.wstring*)c, (std.wstring*)sub, 0U);
            int result;
            // Maps the not-found position value npos to -1; any other position is returned cast to
            // int.
            if (position == npos)
            {
                result = -1;
            }
            else
            {
                result = (int)position;
            }
            return result;
        }
        
        internal static unsafe wxString* StringRemove(wxString* c, uint nStart, uint nLen)
        {
            // Erases nLen units starting at nStart, in place, and returns c.
            WideErase((std.wstring*)c, nStart, nLen);
            return c;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool StringEquals(wxString* s1, wxString* s2)
        {
            // A length mismatch returns false before the content comparison runs.
            return WideLength((std.wstring*)s1) == WideLength((std.wstring*)s2) && 0 == StringCompare(s1, s2);
        }
        
        internal static unsafe char* wxStrcpy(char* dest, char* src)
        {
            // The byte distance between dest and src is used to find each write address from the
            // read pointer. The terminator is copied too, so dest needs room for the whole source
            // plus one unit.
            long offset = (long)dest - (long)src;
            char* from = src;
            short ch;
            do
            {
                ch = *(short*)from;
                *(short*)((byte*)from + offset) = ch;
                from++;
            }
            while (ch != 0);
            return dest;
        }
        
        internal static unsafe void DestroyModuleListNode(wxwxModuleListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyModuleList(wxModuleList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyMenuListNode(wxwxMenuListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyMenuList(wxMenuList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyMenuItemListNode(wxwxMenuItemListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyMenuItemList(wxMenuItemList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroyToolBarToolsListNode(wxwxToolBarToolsListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroyToolBarToolsList(wxToolBarToolsList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void DestroySizerItemListNode(wxwxSizerItemListNode* c)
        {
            DestroyNodeBase((wxNodeBase*)c);
        }
        
        internal static unsafe void DestroySizerItemList(wxSizerItemList* c)
        {
            DestroyListBase((wxListBase*)c);
        }
        
        internal static unsafe void AddLibrarySong(CiTunesLib* c, CLibSongInfo* pItem)
        {
            // The CiTunesLib is treated as a pointer array at its start, and the song info pointer
            // is appended as one entry.
            AddToPointerArray((wxBaseArrayPtrVoid*)c, pItem, 1U);
        }
        
        [return: MarshalAs(UnmanagedType.U2)]
        internal static char HexToNum([MarshalAs(UnmanagedType.U2)] char chHex)
        {
            // The unsigned cast makes characters below '0' wrap to large values, so a single
            // comparison checks the whole range. Characters that are not hex digits give 0.
            if ((ushort)(chHex - '0') <= 9)
            {
                return (char)(chHex - '0');
            }
            if ((ushort)(chHex - 'A') <= 5)
            {
                // 'A' minus '7' is 10, so 'A' to 'F' map to 10 to 15.
                return (char)(chHex - '7');
            }
            if ((ushort)(chHex - 'a') <= 5)
            {
                // 'a' minus 'W' is 10, so lowercase hex digits also map to 10 to 15.
                return (char)(chHex - 'W');
            }
            return '\0';
        }
        
        internal static unsafe void UnBase64(byte* szBase64, byte* szSource)
        {
            if (szSource != null)
            {
                if (szBase64 != null)
                {
                    // Rewrites the four input bytes in place as 6-bit values: A-Z become 0-25, a-z
                    // become 26-51, 0-9 become 52-61, '+' becomes 62, '/' becomes 63 and '='
                    // becomes 0. Any other byte is left unchanged.
                    int i = 0;
                    do
                    {
                        byte b = szBase64[i];
                        if ((uint)(b - 65) <= 25U)
                        {
                            szBase64[i] = (byte)(b - 65);
                        }
                        else if ((uint)(b - 97) <= 25U)
                        {
                            szBase64[i] = (byte)(b - 71);
                        }
                        else if ((uint)(b - 48) <= 9U)
                        {
                            szBase64[i] = (byte)(b + 4);
                        }
                        else if (b == 43)
                        {
                            szBase64[i] = 62;
                        }
                        else if (b == 47)
                        {
                            szBase64[i] = 63;
                        }
                        else if (b == 61)
                        {
                            szBase64[i] = 0;
                        }
                        i++;
                    }
                    while (i < 4);
                    *szSource = (byte)(*szBase64 << 2 | szBase64[1] >> 4);
                    // The three output bytes are packed from the four 6-bit values. For the input
                    // "TWFu", the values 19, 22, 5 and 46 yield 77, 97 and 110, which spell "Man".
                    szSource[1] = (byte)(szBase64[1] << 4 | szBase64[2] >> 2);
                    szSource[2] = (byte)(szBase64[2] << 6 | szBase64[3]);
                }
            }
        }
        
        internal static unsafe void DestroyLibraryReader(CiTunesXml* c)
        {
            // The song entries are freed before the list holding them is destroyed.
            FreeLibrarySongs(c);
            DestroyLibrarySongList(c);
        }
        
        internal static unsafe void DestroyCriticalSectionLocker(wxCriticalSectionLocker* c)
        {
            // The first 4 bytes of the locker hold the critical section that it leaves.
            LeaveCriticalSection(*(int*)c);
        }
        
        internal static unsafe void DestroyPodDetectThread(CiPodDetectThread* c)
        {
            // Both detection thread types are destroyed through their wxThread base at offset 0.
            DestroyThread((wxThread*)c);
        }
        
        internal static unsafe void eal(CiPodDetectThread* c)
        {
        }
        
        internal static unsafe void DestroyPhoneDetectThread(CiPhoneDetectThread* c)
        {
            DestroyThread((wxThread*)c);
        }
        
        internal static unsafe void eap(CiPhoneDetectThread* c)
        {
        }
        
        internal static unsafe void* PhoneDetectThreadEntry(CiPhoneDetectThread* c)
        {
            // Runs DetectPhone on the thread and returns null as the thread's result.
            DetectPhone();
            return null;
        }
        
        internal static unsafe wxSize* ConstructSize(wxSize* c, int xx, int yy)
        {
            *(int*)c = xx;
            *(int*)((byte*)c + 4) = yy;
            return c;
        }
        
        internal static unsafe void DestroySplitterEvent(wxSplitterEvent* c)
        {
            DestroyCommandEvent((wxCommandEvent*)c);
        }
        
        internal static unsafe void DestroyObjectEventFunctor(wxObjectEventFunctor* c)
        {
            DestroyEventFunctor((wxEventFunctor*)c);
        }
        
        internal static unsafe void Connect(wxEvtHandler* c, int winid, int eventType, EvtHandlerFunc func, wxObject* userData, wxEvtHandler* eventSink)
        {
            // Passing -1 as the last id binds the handler to the single id winid.
            Connect(c, winid, -1, eventType, func, userData, eventSink);
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool StringDiffers(char* x, wxString* y)
        {
            // Nonzero from the comparison means the strings differ; the argument order is swapped
            // to match StringCompare.
            return 0 != StringCompare(y, x);
        }
        
        internal static unsafe char* wxStrcat(char* dest, char* src)
        {
            char* from = src;
            char* to = dest;
            // Advances to the terminator of dest, so the copy starts there. For example, dest "ab"
            // with src "c" becomes "abc".
            if (*dest != 0)
            {
                do
                {
                    to++;
                }
                while (*to != 0);
            }
            char ch = *src;
            *to = ch;
            // The first source unit has already been copied; if it was the terminator, dest is
            // already complete.
            if (ch != 0)
            {
                do
                {
                    to++;
                    from++;
                    ch = *from;
                    *to = ch;
                }
                while (ch != 0);
            }
            return dest;
        }
        
        internal static unsafe char* wxStrcat(char* dest, wxString* src)
        {
            char* from = WideChars((std.wstring*)src);
            char* to = dest;
            if (*dest != 0)
            {
                do
                {
                    to++;
                }
                while (*to != 0);
            }
            // Appends the wxString's characters, including the terminator, at the end of dest.
            // dest needs room for both lengths plus one unit.
            char ch = *from;
            *to = ch;
            if (ch != 0)
            {
                do
                {
                    to++;
                    from++;
                    ch = *from;
                    *to = ch;
                }
                while (ch != 0);
            }
            return dest;
        }
        
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ech(ItemBase* c)
        {
            // Reads the byte at offset 5 of the object as a flag; any nonzero value gives true.
            return *((byte*)c + 5) != 0;
        }
        
        internal static unsafe void SetSongTrackId(Song* c, int trackId)
        {
            *(int*)((byte*)c + 312) = trackId;
        }
        
        internal static unsafe int ecj(ListBase* c)
        {
            // Returns the 32-bit value stored at byte offset 60 of the object.
            return *(int*)((byte*)c + 60);
        }
    }
}
