using System;

namespace Stubs
{
    public class TorritixServer
    {
        public TorritixServer(string prefix) { }
        public void Start() { throw new NotImplementedException(); }
        public void Stop() { }
    }
}
