using System;

namespace Stubs
{
    public class ConsoleService
    {
        public ConsoleService(string prefix) { }
        public void Start() { throw new NotImplementedException(); }
        public void Stop() { }
    }
}
