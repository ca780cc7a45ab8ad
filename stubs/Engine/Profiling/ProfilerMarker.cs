// Stand-in for Unity.Profiling: src only imports the namespace; ProfilerMarker measures nothing here.
using System;

namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name) => Name = name;

        public string Name { get; }
        public void Begin() { }
        public void End() { }
        public AutoScope Auto() => default;

        public readonly struct AutoScope : IDisposable
        {
            public void Dispose() { }
        }
    }
}
