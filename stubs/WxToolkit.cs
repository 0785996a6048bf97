// Stand-in for the GUI toolkit's lists, events, functors, arrays, files, converters, buffers and threads:
// no list, event, file, thread or window is made here, so their teardown and set-up calls do nothing and
// the sizes below are this stand-in's own. The pointer array and the logging state do their real work.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace iCopyBot
{
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxNodeBase { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxObjectListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxStringListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxPointListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxGDIImageHandlerListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxVariantListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxAnyListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxWindowListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxZipEntryList_Node { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxModuleListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxMenuListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxMenuItemListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxToolBarToolsListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct wxwxSizerItemListNode { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxListBase { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxObjectList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxStringListBase { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxStringList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxPointList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxGDIImageHandlerList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxVariantList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxAnyList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxWindowList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxZipEntryList_ { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxModuleList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxMenuList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxMenuItemList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxToolBarToolsList { }
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct wxSizerItemList { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxCommandEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxNotifyEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxScrollEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxChildFocusEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxWindowCreateEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxWindowDestroyEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxClipboardTextEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxContextMenuEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxWindowModalDialogEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 96)] internal struct wxSplitterEvent { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wxEventFunctor { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct wxObjectEventFunctor { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct EvtHandlerFunc { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct wxObject { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct wxEvtHandler { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct wxArrayString { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct wxBaseArrayInt { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct wxArrayInt { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct wxFile { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wxMBConv { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct wxMBConvUTF8 { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wxMBConvStrictUTF8 { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wxScopedCharBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wxScopedWCharBuffer { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct wxThread { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wxCriticalSectionLocker { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct wxLogNull { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct wxSize { }

    // A growable array of pointers: capacity, count and the items.
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct wxBaseArrayPtrVoid
    {
        internal uint capacity, count;
        internal void** items;
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct wxArrayPtrVoid { }

    internal partial class Module1
    {
        // The main thread's id (0: none recorded) and whether logging is on.
        internal static uint mainThreadId;
        internal static bool loggingEnabled = true;

        // Logging turned off for this thread alone.
        [ThreadStatic] internal static bool threadLoggingOff;

        internal static uint CurrentThreadId()
        {
            return (uint)Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Returns nothing in this stub, unlike wxLog::EnableThreadLogging, which returns whether
        /// logging was enabled before.
        /// </summary>
        internal static void EnableThreadLogging(bool enable)
        {
            threadLoggingOff = !enable;
        }

        internal static unsafe void InitPointerArray(wxBaseArrayPtrVoid* c)
        {
            *c = default(wxBaseArrayPtrVoid);
        }

        internal static unsafe void FreePointerArray(wxBaseArrayPtrVoid* c)
        {
            Marshal.FreeHGlobal((IntPtr)c->items);
            *c = default(wxBaseArrayPtrVoid);
        }

        internal static unsafe void AddToPointerArray(wxBaseArrayPtrVoid* c, void* lItem, uint nInsert)
        {
            if (c->count + nInsert > c->capacity)
            {
                c->capacity = Math.Max(c->count + nInsert, c->capacity * 2U);
                IntPtr bytes = (IntPtr)(c->capacity * sizeof(void*));
                c->items = (void**)(c->items == null ? Marshal.AllocHGlobal(bytes) : Marshal.ReAllocHGlobal((IntPtr)c->items, bytes));
            }
            while (nInsert-- > 0U)
            {
                c->items[c->count++] = lItem;
            }
        }

        internal static unsafe void DestroyNodeBase(wxNodeBase* c) { }
        internal static unsafe void DestroyListBase(wxListBase* c) { }
        internal static unsafe void DestroyCommandEvent(wxCommandEvent* c) { }
        internal static unsafe void DestroyEventFunctor(wxEventFunctor* c) { }
        internal static unsafe void DestroyBaseArrayInt(wxBaseArrayInt* c) { }
        internal static unsafe void InitArrayString(wxArrayString* c, bool autoSort) { }
        internal static unsafe void CloseFile(wxFile* c) { }
        internal static unsafe void DestroyMBConv(wxMBConv* c) { }
        internal static unsafe void ReleaseCharBuffer(wxScopedCharBuffer* c) { }
        internal static unsafe void ReleaseWCharBuffer(wxScopedWCharBuffer* c) { }
        internal static unsafe void DestroyThread(wxThread* c) { }
        internal static void LeaveCriticalSection(int critsect) { }
        internal static unsafe void Connect(wxEvtHandler* c, int winid, int lastId, int eventType, EvtHandlerFunc func, wxObject* userData, wxEvtHandler* eventSink) { }
    }
}
