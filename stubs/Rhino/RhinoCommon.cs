// Stand-in for RhinoCommon, Rhino's API: only the members the plug-in and its script use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino
{
  public static class RhinoApp
  {
    public static void WriteLine(string message) { Console.WriteLine(message); }

    public static void WriteLine(string format, params object[] args) { Console.WriteLine(format, args); }

    public static object GetPlugInObject(string name)
    {
      // Only the name Grasshopper yields an object in this stub, whereas Rhino's GetPlugInObject
      // looks up any loaded plug-in that exposes one.
      return name == "Grasshopper" ? new Grasshopper.Plugin.GH_RhinoScriptInterface() : null;
    }
  }

  public class RhinoDoc
  {
    public List<DocObjects.RhinoObject> Objects { get; } = new List<DocObjects.RhinoObject>();

    // Opens an OBJ file: "o NAME" starts an object, "v X Y Z" a vertex, "f I J K ..." a face.
    internal RhinoDoc(string path)
    {
      var vertices = new List<double[]>();
      foreach (var line in System.IO.File.ReadLines(path))
      {
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length < 2)
          continue;
        var values = parts.Skip(1);
        if (parts[0] == "o")
          Objects.Add(new DocObjects.RhinoObject { Name = parts[1], Geometry = new Geometry.Mesh(vertices) });
        else if (parts[0] == "v")
          vertices.Add(values.Select(x => double.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
        else if (parts[0] == "f")
          Objects.Last().Geometry.faces.Add(values.Select(x => int.Parse(x) - 1).ToArray());
      }
    }
  }
}

namespace Rhino.DocObjects
{
  public class RhinoObject
  {
    public string Name { get; internal set; }
    public Geometry.Mesh Geometry { get; internal set; }
  }
}

namespace Rhino.Geometry
{
  public class Mesh
  {
    readonly List<double[]> vertices;
    internal readonly List<int[]> faces = new List<int[]>();

    internal Mesh(List<double[]> vertices) { this.vertices = vertices; }

    IEnumerable<(int, int)> Edges()
    {
      return faces.SelectMany(f => f.Select((v, i) => (v, f[(i + 1) % f.Length])));
    }

    // Closed: every edge is met exactly once more, in the opposite direction.
    public bool IsClosed
    {
      get { return faces.Count > 0 && Edges().All(e => Edges().Count(o => o == (e.Item2, e.Item1)) == 1); }
    }

    // Divergence theorem: the signed volumes of the tetrahedra of each face's triangle fan and the origin.
    public double Volume()
    {
      double sum = 0;
      foreach (var f in faces)
      {
        for (int i = 1; i + 1 < f.Length; i++)
        {
          double[] a = vertices[f[0]], b = vertices[f[i]], c = vertices[f[i + 1]];
          sum += a[0] * (b[1] * c[2] - b[2] * c[1]) - a[1] * (b[0] * c[2] - b[2] * c[0]) + a[2] * (b[0] * c[1] - b[1] * c[0]);
        }
      }
      return Math.Abs(sum) / 6;
    }
  }
}

namespace Rhino.PlugIns
{
  public enum LoadReturnCode { Success }

  public abstract class PlugIn
  {
    protected internal virtual LoadReturnCode OnLoad(ref string errorMessage) { return LoadReturnCode.Success; }
  }
}

namespace Rhino.Commands
{
  /// <summary>
  /// Only two results here, whereas RhinoCommon's Result also has values such as Cancel and
  /// Nothing.
  /// </summary>
  public enum Result { Success, Failure }

  /// <summary>
  /// RhinoCommon also has RunMode.Scripted, which this stub lacks, so every command runs as
  /// Interactive.
  /// </summary>
  public enum RunMode { Interactive }

  [Flags]
  public enum Style { Hidden = 1, ScriptRunner = 2 }

  public class CommandStyleAttribute : Attribute
  {
    /// <summary>
    /// The style argument is dropped here, whereas RhinoCommon keeps it in the attribute's Styles
    /// property.
    /// </summary>
    public CommandStyleAttribute(Style style) { }
  }

  public abstract class Command
  {
    public abstract string EnglishName { get; }

    /// <summary>
    /// Protected internal here, which lets Program call it, whereas RhinoCommon declares it
    /// protected.
    /// </summary>
    protected internal abstract Result RunCommand(RhinoDoc doc, RunMode mode);
  }
}

namespace Rhino.Runtime
{
  // Hands the script on to IronPython.
  public class PythonScript
  {
    readonly Microsoft.Scripting.Hosting.ScriptEngine engine = IronPython.Hosting.Python.CreateEngine();
    internal readonly Microsoft.Scripting.Hosting.ScriptScope scope;

    PythonScript() { scope = engine.CreateScope(); }

    public static PythonScript Create() { return new PythonScript(); }

    public PythonCompiledCode Compile(string script)
    {
      try
      {
        var source = engine.CreateScriptSourceFromString(script, Microsoft.Scripting.SourceCodeKind.Statements);
        return new PythonCompiledCode { code = source.Compile() };
      }
      catch (Microsoft.Scripting.SyntaxErrorException)
      {
        return null;
      }
    }

    public RhinoDoc ScriptContextDoc
    {
      set { IronPython.Hosting.Python.CreateModule(engine, "scriptcontext").SetVariable("doc", value); }
    }

    public void SetVariable(string name, object value) { scope.SetVariable(name, value); }
  }

  public class PythonCompiledCode
  {
    internal Microsoft.Scripting.Hosting.CompiledCode code;

    public void Execute(PythonScript script) { code.Execute(script.scope); }
  }
}
