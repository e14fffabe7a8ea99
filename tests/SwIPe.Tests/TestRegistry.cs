using System;
using Microsoft.Win32;
using PaymentGatewaySwipe;

// WinForms and fontconfig under Mono are not safe to use from several test threads at once
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SwIPe.Tests
{
    /// <summary>
    /// Points the program's settings at a key of its own for one test, and removes it afterwards.
    /// </summary>
    public sealed class TestRegistry : IDisposable
    {
        private readonly string previousSubKey = Options.subKey;

        public TestRegistry()
        {
            Options.subKey = "SOFTWARE\\SwIPe tests\\" + Guid.NewGuid().ToString("N");
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Options.subKey, false);
            Options.subKey = previousSubKey;
        }
    }
}
