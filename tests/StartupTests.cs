using System;
using System.Reflection;
using iCopyBot;
using Xunit;

// The module keeps process-wide state (heap, logging, phone connection): its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class StartupTests
{
    // Runs in a new application domain, where the module starts on first use.
    public class InDomain : MarshalByRefObject
    {
        static void Ran()
        {
            Environment.SetEnvironmentVariable("EXIT_RUNS", Environment.GetEnvironmentVariable("EXIT_RUNS") + "x");
        }

        public string Start(bool raiseTwice)
        {
            // This domain's heap too lies below 2 GB, where a 4-byte slot holds its blocks.
            long block = (long)Module1.calloc(1U, 8U);
            string state = Module1.domainStarted + " " + Module1.loadedDomains + " " + Module1.LockExists() + " " + (block == (int)block);
            // More than the first 128-byte block holds.
            for (int i = 0; i < 20; i++)
            {
                Module1._atexit_m(&Ran);
            }
            if (raiseTwice)
            {
                Module1.OnDomainUnload(null, EventArgs.Empty);
                Module1.OnDomainUnload(null, EventArgs.Empty);
                state += " " + Module1.LockExists();
            }
            return state;
        }

        public string FailStart()
        {
            Module1.processPartStarted = false;
            Module1.__native_dllmain_reason = 1U;
            LanguageSupport l;
            Module1.ConstructLanguageSupport(&l);
            try
            {
                Module1.StartModule(&l);
                return "started";
            }
            catch (InvalidOperationException e)
            {
                return e.Message + Module1.loadedDomains;
            }
            finally
            {
                Module1.DestroyLanguageSupport(&l);
            }
        }
    }

    static string InNewDomain(Func<InDomain, string> job)
    {
        AppDomain domain = AppDomain.CreateDomain("module", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            return job((InDomain)domain.CreateInstanceAndUnwrap(typeof(InDomain).Assembly.FullName, typeof(InDomain).FullName));
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    [Fact]
    public void StartsOnFirstUseAndRunsItsExitListOnceWhenTheDomainUnloads()
    {
        // This domain maps its heap first, so the new domain has to find a region of its own.
        Module1.free(Module1.calloc(1U, 8U));
        Environment.SetEnvironmentVariable("EXIT_RUNS", null);
        Assert.Equal("1 1 True True", InNewDomain(d => d.Start(false)));
        Assert.Equal(new string('x', 20), Environment.GetEnvironmentVariable("EXIT_RUNS"));

        Environment.SetEnvironmentVariable("EXIT_RUNS", null);
        Assert.Equal("1 1 True True False", InNewDomain(d => d.Start(true)));
        Assert.Equal(new string('x', 20), Environment.GetEnvironmentVariable("EXIT_RUNS"));
    }

    [Fact]
    public void AFailedStartUpStepSurfacesWithItsMessageAndUndoesTheCount()
    {
        Assert.Equal("The C++ module failed to load while attempting to initialize the default appdomain.\n1",
            InNewDomain(d => d.FailStart()));
    }

    [Fact]
    public void ResolvesAMethodTokenToACallableFunction()
    {
        int token = typeof(Module1).GetMethod("HexToNum", BindingFlags.Static | BindingFlags.NonPublic).MetadataToken;
        delegate*<char, char> hexToNum = (delegate*<char, char>)Module1.FunctionFromToken((delegate*<void*>)(void*)token);
        Assert.Equal('\u000b', hexToNum('b'));
    }
}
