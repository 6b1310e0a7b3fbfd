/*
 * Registers a Rhino plug-in and two commands that each read a resource from the assembly's
 * "ScriptCode" table, decrypt it into UTF-8 text and run it. AVVolumes compiles that text as a
 * Python script and executes it against the active document. The hidden AV_Volumes command turns
 * the text into a Grasshopper document and hands it to Grasshopper's RunAsCommand, found through
 * reflection. Both commands keep what they load in instance fields, so later runs reuse it instead
 * of reading and decrypting again.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Command = Rhino.Commands.Command;

public class CompilerPlugin : Rhino.PlugIns.PlugIn
{
  ///<summary>Constructor</summary>
  public CompilerPlugin() { }

  static CompilerPlugin()
  {
  }

  /// <summary>
  /// Static guard, so after the first call LoadLibraries returns at once.
  /// </summary>
  private static bool librariesLoaded;
  internal static void LoadLibraries()
  {
    if (librariesLoaded)
      return;
    librariesLoaded = true;

  }

  /// <summary>After the plug-in has loaded and just before it is put in service,
  /// Rhino will call the OnLoad method.</summary>
  protected override Rhino.PlugIns.LoadReturnCode OnLoad(ref string errorMessage)
  {
    // The base class result is returned unchanged.
    var rc = base.OnLoad(ref errorMessage);

    string message = "";
    if (!String.IsNullOrWhiteSpace(message))
    {
      Rhino.RhinoApp.WriteLine(message);
    }

    return rc;
  }
}

[Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
public class Command_AVVolumes : Rhino.Commands.Command
{
  public override string EnglishName { get { return "AVVolumes"; } }

  /// <summary>
  /// The script instance is kept with its compiled code because Execute runs that code inside this
  /// same instance.
  /// </summary>
  Rhino.Runtime.PythonScript m_script;
  Rhino.Runtime.PythonCompiledCode m_compiledCode;
  protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
  {
    CompilerPlugin.LoadLibraries();

    // If compiling failed on an earlier run the field is still null, so every run tries again
    // until it succeeds.
    if (null == m_compiledCode)
    {
      var rm = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var s = rm.GetString("AVVolumes");
      // DecryptString throws if the resource is missing (null), and returns an empty string if the
      // resource is empty.
      s = DecryptString(s);
      m_script = Rhino.Runtime.PythonScript.Create();
      m_compiledCode = m_script.Compile(s);
    }
    if (null == m_compiledCode)
    {
      Rhino.RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", this.EnglishName);
      return Rhino.Commands.Result.Failure;
    }

    // Set on every run because the active document can change between runs while the script stays
    // cached.
    m_script.ScriptContextDoc = doc;
    // Makes a script's `if __name__ == "__main__":` block run as it would from the command line.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);
    return Rhino.Commands.Result.Success;
  }

  /// <summary>
  /// Base64-decodes the text, then decrypts it with AES (Rijndael with a 128-bit block) in CBC mode
  /// with PKCS7 padding; the key and the IV are both the 16 bytes of the Guid. Bad base64 throws
  /// FormatException, and a wrong key or damaged data throws CryptographicException.
  /// </summary>
  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException(nameof(text)); }
    if (text.Length == 0) { return string.Empty; }
    byte[] buffer = Convert.FromBase64String(text);
    var rijndaelKey = new System.Guid("00000000-0000-0000-0000-000000000000");
    var rijndaelCipher = new System.Security.Cryptography.RijndaelManaged();
    // 128 bits matches the 16 bytes returned by Guid.ToByteArray.
    rijndaelCipher.KeySize = 128;
    rijndaelCipher.BlockSize = 128;
    rijndaelCipher.Key = rijndaelKey.ToByteArray();
    rijndaelCipher.IV = rijndaelKey.ToByteArray();
    rijndaelCipher.Mode = System.Security.Cryptography.CipherMode.CBC;
    rijndaelCipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
    var transform = rijndaelCipher.CreateDecryptor();
    byte[] plainText = transform.TransformFinalBlock(buffer, 0, buffer.Length);
    return System.Text.Encoding.UTF8.GetString(plainText);
  }
}

[Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden | Rhino.Commands.Style.ScriptRunner)]
public class Command_AV_Volumes : Command
{
  Grasshopper.Kernel.GH_Document _ghDoc;

  public override string EnglishName { get { return "AV_Volumes"; } }

  protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
  {
    if (null == _ghDoc)
    {
      var ghArchive = new GH_IO.Serialization.GH_Archive();
      var rm = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var s = rm.GetString("AV_Volumes");
      s = DecryptString(s);
      bool read_archive;
      // The file extension picks the format: with "CALVOTOR-Volumes.gh" the decrypted text is
      // itself base64 of a binary archive, so it is decoded a second time.
      if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
      {
        var data = Convert.FromBase64String(s);
        read_archive = ghArchive.Deserialize_Binary(data);
      }
      else
      {
        read_archive = ghArchive.Deserialize_Xml(s);
      }
      _ghDoc = new Grasshopper.Kernel.GH_Document();
      // Copies the archive's "Definition" chunk into the new document, which is then cached for
      // later runs.
      ghArchive.ExtractObject(_ghDoc, "Definition");
    }

    var gh = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
    // The method is looked up by name; when Grasshopper lacks it, the result is null and the
    // command fails with a message.
    var rungrasshopper = gh.GetType().GetMethod("RunAsCommand");
    if (rungrasshopper == null)
    {
      Rhino.RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
      return Rhino.Commands.Result.Failure;
    }

    // Expiring the cached document makes each run compute a new solution instead of reusing the
    // previous one.
    _ghDoc.ExpireSolution();

    // RunAsCommand receives the definition, this command, the document and the run mode, and its
    // return value is cast to Result.
    return (Rhino.Commands.Result)rungrasshopper.Invoke(gh, new object[] { _ghDoc, this, doc, mode });
  }

  private string DecryptString(string text)
  {
    if (text == null) { throw new ArgumentNullException(nameof(text)); }
    if (text.Length == 0) { return string.Empty; }
    byte[] buffer = Convert.FromBase64String(text);
    var rijndaelKey = new System.Guid("00000000-0000-0000-0000-000000000000");
    var rijndaelCipher = new System.Security.Cryptography.RijndaelManaged();
    rijndaelCipher.KeySize = 128;
    rijndaelCipher.BlockSize = 128;
    rijndaelCipher.Key = rijndaelKey.ToByteArray();
    rijndaelCipher.IV = rijndaelKey.ToByteArray();
    rijndaelCipher.Mode = System.Security.Cryptography.CipherMode.CBC;
    rijndaelCipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
    var transform = rijndaelCipher.CreateDecryptor();
    byte[] plainText = transform.TransformFinalBlock(buffer, 0, buffer.Length);
    return System.Text.Encoding.UTF8.GetString(plainText);
  }

  /// <summary>
  /// Only the ".gh" ending matters here, compared without regard to case.
  /// </summary>
  string _definitionName = "CALVOTOR-Volumes.gh";
}
