// The host's part of starting a ZWTraffic command, as ZWCAD does it: load ZWTraffic.dll (NETLOAD), find the
// [CommandMethod] whose global name is the first argument and invoke it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ZwSoft.ZwCAD.Runtime;

class Program
{
    static int Main(string[] args)
    {
        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZWTraffic.dll"));
        MethodInfo command = plugin.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName == args[0]);
        if (command == null)
        {
            Console.Error.WriteLine("Unknown command: " + args[0]);
            return 1;
        }
        command.Invoke(null, null);
        return 0;
    }
}
