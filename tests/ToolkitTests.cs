/*
 * Drives toolkit wrappers on raw memory: a pointer array filled by repeated adds and emptied on
 * destroy, the choice of where a log-suppression object restores its saved flag, heap blocks
 * handed back by the release helpers, and a reflection sweep of constructors and destructors over
 * zero-filled memory.
 */
using System;
using System.Linq;
using System.Reflection;
using iCopyBot;
using Xunit;

public unsafe class ToolkitTests
{
    [Fact]
    public void APointerArrayHoldsItsItemsInOrder()
    {
        wxArrayPtrVoid array;
        Module1.ConstructArrayPtrVoid(&array);
        // The third argument is a repeat count: one 1 and then three 2s give four items, read back
        // as "1222".
        Module1.AddToArrayPtrVoid(&array, (void*)1, 1U);
        Module1.AddToArrayPtrVoid(&array, (void*)2, 3U);
        wxBaseArrayPtrVoid* items = (wxBaseArrayPtrVoid*)&array;
        Assert.Equal(4U, items->count);
        Assert.Equal("1222", "" + (long)items->items[0] + (long)items->items[1] + (long)items->items[2] + (long)items->items[3]);
        Module1.DestroyArrayPtrVoid(&array);
        Assert.Equal(0U, items->count);
        Assert.True(items->items == null);
    }

    [Fact]
    public void LogSuppressionHandsTheSavedFlagToTheMainThreadOrThisOne()
    {
        bool saved = false;
        Module1.loggingEnabled = true;
        // The bool's address is passed as the object, so the flag it restores is the false held in
        // saved.
        Module1.DestroyLogNull((wxLogNull*)&saved);
        Assert.False(Module1.loggingEnabled);

        Module1.loggingEnabled = true;
        Module1.mainThreadId = Module1.CurrentThreadId();
        Module1.DestroyLogNull((wxLogNull*)&saved);
        Assert.False(Module1.loggingEnabled);

        Module1.loggingEnabled = true;
        // When mainThreadId names another thread, loggingEnabled stays as it was and
        // threadLoggingOff is set instead.
        Module1.mainThreadId = Module1.CurrentThreadId() + 1U;
        Module1.DestroyLogNull((wxLogNull*)&saved);
        Assert.True(Module1.loggingEnabled);
        Assert.True(Module1.threadLoggingOff);
        Module1.mainThreadId = 0U;
        Module1.threadLoggingOff = false;
    }

    [Fact]
    public void ReleasedBuffersGoBackToTheHeap()
    {
        void* block = Module1.calloc(1U, 200U);
        wxString.ConvertedBuffer converted;
        im first;
        io second;
        *(int*)&converted = *(int*)&first = *(int*)&second = (int)block;
        Module1.FreeConvertedBuffer(&converted);
        // Freeing puts the block back, so the next 200-byte request returns the same address.
        Assert.True(Module1.calloc(1U, 200U) == block);
        Module1.FreeHeapBlock(&first);
        Assert.True(Module1.calloc(1U, 200U) == block);
        Module1.FreeHeapBlock(&second);
        Assert.True(Module1.calloc(1U, 200U) == block);
        *(int*)&first = *(int*)&second = 0;
        Module1.FreeHeapBlock(&first);
        Module1.FreeHeapBlock(&second);
    }

    [Fact]
    public void ToolkitWrappersRunOnZeroedObjects()
    {
        string[] names = ("ConstructArrayString DestroyObjectListNode DestroyObjectList DestroyStringListNode "
            + "DestroyStringListBase DestroyStringList DestroyArrayInt DestroyFile DestroyPointListNode "
            + "DestroyPointList DestroyGDIImageHandlerListNode DestroyGDIImageHandlerList "
            + "DestroyVariantListNode DestroyVariantList DestroyAnyListNode DestroyAnyList DestroyNotifyEvent "
            + "DestroyScrollEvent DestroyChildFocusEvent DestroyWindowCreateEvent DestroyWindowDestroyEvent "
            + "DestroyClipboardTextEvent DestroyContextMenuEvent DestroyWindowListNode DestroyWindowList "
            + "DestroyWindowModalDialogEvent DestroyZipEntryListNode DestroyZipEntryList DestroyModuleListNode "
            + "DestroyModuleList DestroyMenuListNode DestroyMenuList DestroyMenuItemListNode "
            + "DestroyMenuItemList DestroyToolBarToolsListNode DestroyToolBarToolsList DestroySizerItemListNode "
            + "DestroySizerItemList DestroySplitterEvent DestroyObjectEventFunctor Connect "
            + "DestroyCriticalSectionLocker DestroyMBConvStrictUTF8 DestroyMBConvUTF8 DestroyScopedCharBuffer "
            + "DestroyScopedWCharBuffer DestroyPodDetectThread eal DestroyPhoneDetectThread eap SendMessage").Split(' ');
        byte* zeroes = stackalloc byte[256];
        IntPtr zeroed = (IntPtr)zeroes;
        // Every pointer parameter gets the same 256 zeroed bytes and every other parameter a newly
        // created instance; names not found on Module1 are skipped, and any exception thrown fails
        // the test.
        foreach (MethodInfo m in typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(m => names.Contains(m.Name)))
        {
            m.Invoke(null, Array.ConvertAll(m.GetParameters(), p => p.ParameterType.IsPointer
                ? (object)zeroed : Activator.CreateInstance(p.ParameterType)));
        }
        Module1.DestroyNonRttiObject((wxString.__non_rtti_object*)zeroes);
        wxSize size;
        Module1.ConstructSize(&size, 3, 4);
        // ConstructSize(3, 4) puts the first value in the low four bytes and the second in the
        // high four, so reading them together gives 4 << 32 | 3.
        Assert.Equal(4L << 32 | 3L, *(long*)&size);
    }
}
