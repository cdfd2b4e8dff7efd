// Example: does the browser's part for JavaScriptToServer. It calls the method named on its
// command line with the given string arguments, as the web page's script would.
// Usage: ScriptHost <method> [argument ...]   for instance: ScriptHost signUp Anna Smith anna@example.com pw
using System;
using System.Linq;
using DaldaVio;

namespace ScriptHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: ScriptHost <method> [argument ...]");
                return;
            }
            typeof(JavaScriptToServer).GetMethod(args[0]).Invoke(new JavaScriptToServer(), args.Skip(1).ToArray<object>());
        }
    }
}
