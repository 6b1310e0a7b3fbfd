// Stand-in Rhino program: loads a plug-in, opens an OBJ model and runs the command names typed on standard input.
using System;
using System.Linq;

static class Program
{
  static void Main(string[] args)
  {
    var types = System.Reflection.Assembly.LoadFrom(System.IO.Path.GetFullPath(args[0])).GetTypes();
    var commands = types.Where(t => t.IsSubclassOf(typeof(Rhino.Commands.Command)))
      .Select(t => (Rhino.Commands.Command)Activator.CreateInstance(t)).ToDictionary(c => c.EnglishName);
    var plugIn = (Rhino.PlugIns.PlugIn)Activator.CreateInstance(types.First(t => t.IsSubclassOf(typeof(Rhino.PlugIns.PlugIn))));
    string errorMessage = "";
    Rhino.RhinoApp.WriteLine("OnLoad: {0}", plugIn.OnLoad(ref errorMessage));
    var doc = new Rhino.RhinoDoc(args[1]);
    string name;
    while ((name = Console.ReadLine()) != null)
    {
      // Command names are matched case-sensitively here, unlike Rhino's command line, which
      // ignores case.
      if (commands.TryGetValue(name.Trim(), out var command))
        Rhino.RhinoApp.WriteLine("{0}: {1}", command.EnglishName, command.RunCommand(doc, Rhino.Commands.RunMode.Interactive));
      else
        Rhino.RhinoApp.WriteLine("Unknown command: {0}", name);
    }
  }
}
