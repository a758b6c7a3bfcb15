using System;

namespace Stubs
{
    public static class DiagnosticTool
    {
        public static int Run(string[] args) { throw new NotImplementedException(); }
    }
}
