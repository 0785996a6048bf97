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
        Module1.dwj(&array);
        Module1.dwl(&array, (void*)1, 1U);
        Module1.dwl(&array, (void*)2, 3U);
        wxBaseArrayPtrVoid* items = (wxBaseArrayPtrVoid*)&array;
        Assert.Equal(4U, items->count);
        Assert.Equal("1222", "" + (long)items->items[0] + (long)items->items[1] + (long)items->items[2] + (long)items->items[3]);
        Module1.dwk(&array);
        Assert.Equal(0U, items->count);
        Assert.True(items->items == null);
    }

    [Fact]
    public void LogSuppressionHandsTheSavedFlagToTheMainThreadOrThisOne()
    {
        bool saved = false;
        Module1.dkr = true;
        Module1.dto((wxLogNull*)&saved);
        Assert.False(Module1.dkr);

        Module1.dkr = true;
        Module1.dkq = Module1.fem();
        Module1.dto((wxLogNull*)&saved);
        Assert.False(Module1.dkr);

        Module1.dkr = true;
        Module1.dkq = Module1.fem() + 1U;
        Module1.dto((wxLogNull*)&saved);
        Assert.True(Module1.dkr);
        Assert.True(Module1.threadLoggingOff);
        Module1.dkq = 0U;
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
        Module1.dvt(&converted);
        Assert.True(Module1.calloc(1U, 200U) == block);
        Module1.dws(&first);
        Assert.True(Module1.calloc(1U, 200U) == block);
        Module1.dwx(&second);
        Assert.True(Module1.calloc(1U, 200U) == block);
        *(int*)&first = *(int*)&second = 0;
        Module1.dws(&first);
        Module1.dwx(&second);
    }

    [Fact]
    public void ToolkitWrappersRunOnZeroedObjects()
    {
        string[] names = ("doa doi dok dom doo doq dor dos dox doz dpd dpf dpo dpq dpt dpv dqi dqk dre dso dsq dsu dsw dtj dtl "
            + "dtn dty dua dyj dyl dyz dzb dzd dzf dzh dzj dzl dzn ebd ebs ebu eae dwc dwe dvp dvs eak eal eao eap SendMessage").Split(' ');
        byte* zeroes = stackalloc byte[256];
        IntPtr zeroed = (IntPtr)zeroes;
        foreach (MethodInfo m in typeof(Module1).GetMethods(BindingFlags.Static | BindingFlags.NonPublic).Where(m => names.Contains(m.Name)))
        {
            m.Invoke(null, Array.ConvertAll(m.GetParameters(), p => p.ParameterType.IsPointer
                ? (object)zeroed : Activator.CreateInstance(p.ParameterType)));
        }
        Module1.dnv((wxString.__non_rtti_object*)zeroes);
        wxSize size;
        Module1.ear(&size, 3, 4);
        Assert.Equal(4L << 32 | 3L, *(long*)&size);
    }
}
