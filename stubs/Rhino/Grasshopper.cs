// Stand-in for GH_IO and Grasshopper: reads an XML archive and hands the definition to a Player that solves nothing.
using System.Linq;
using System.Xml.Linq;

namespace GH_IO.Serialization
{
  public class GH_Archive
  {
    XElement root;

    public bool Deserialize_Xml(string xml)
    {
      root = XElement.Parse(xml);
      return true;
    }

    /// <summary>
    /// Reads the bytes as UTF-8 XML text, unlike GH_IO's binary archive format.
    /// </summary>
    public bool Deserialize_Binary(byte[] data) { return Deserialize_Xml(System.Text.Encoding.UTF8.GetString(data)); }

    public bool ExtractObject(Grasshopper.Kernel.GH_Document document, string name)
    {
      var chunk = root.Element(name);
      if (chunk == null)
        return false;
      document.name = (string)chunk.Attribute("name");
      document.objects = chunk.Elements().Select(e => (string)e.Attribute("name")).ToArray();
      return true;
    }
  }
}

namespace Grasshopper.Kernel
{
  public class GH_Document
  {
    internal string name;
    internal string[] objects = { };
    internal bool expired;

    /// <summary>
    /// Only sets a flag here, whereas Grasshopper's ExpireSolution also expires the document's
    /// objects.
    /// </summary>
    public void ExpireSolution() { expired = true; }
  }
}

namespace Grasshopper.Plugin
{
  // Grasshopper Player.
  public class GH_RhinoScriptInterface
  {
    public Rhino.Commands.Result RunAsCommand(Kernel.GH_Document definition, Rhino.Commands.Command command, Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      Rhino.RhinoApp.WriteLine("Grasshopper Player: {0} runs {1} ({2}), solution expired: {3}, document objects: {4}",
        command.EnglishName, definition.name, string.Join(", ", definition.objects), definition.expired, doc.Objects.Count);
      return Rhino.Commands.Result.Success;
    }
  }
}
