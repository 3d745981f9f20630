using System;
using System.IO;
using Xunit;

// The tests below point the user's application-data folder at a temporary one, which is
// process-wide, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FrontEnd.Tests
{
    /// <summary>
    /// A temporary folder that serves as the user's application-data folder (Mono reads it from
    /// XDG_CONFIG_HOME) until it is disposed and removed.
    /// </summary>
    public sealed class TempAppData : IDisposable
    {
        private readonly string _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public TempAppData()
        {
            Root = Path.Combine(Path.GetTempPath(), "FrontEndTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
        }

        public string Root { get; private set; }

        public string CreateFolder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(Root, name)).FullName + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
            Directory.Delete(Root, true);
        }
    }
}
