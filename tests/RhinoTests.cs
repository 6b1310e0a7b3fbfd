using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

// Each test starts the stand-in Rhino with the plug-in and the sample model, as a user does.
public class RhinoTests
{
  static string Run(string commands)
  {
    var start = new ProcessStartInfo("dotnet", "Rhino.dll AVVolumes.dll model.obj")
    {
      WorkingDirectory = System.AppContext.BaseDirectory,
      RedirectStandardInput = true,
      RedirectStandardOutput = true
    };
    using var process = Process.Start(start);
    process.StandardInput.Write(commands);
    process.StandardInput.Close();
    var output = process.StandardOutput.ReadToEnd();
    process.WaitForExit();
    return output;
  }

  [Fact]
  public void PlugInLoads()
  {
    Assert.StartsWith("OnLoad: Success", Run(""));
  }

  // The second run reuses the compiled script.
  [Fact]
  public void AVVolumesPrintsTheVolumes()
  {
    var output = Run("AVVolumes\nAVVolumes\n");
    Assert.Contains("Box: volume 24.000\nTetrahedron: volume 6.000\nSheet: not closed, no volume\nTotal volume: 30.000\nAVVolumes: Success\n", output);
    Assert.Equal(2, Regex.Matches(output, "Total volume: 30.000").Count);
  }

  // The second run reuses the loaded definition.
  [Fact]
  public void AV_VolumesHandsTheDefinitionToThePlayer()
  {
    var output = Run("AV_Volumes\nAV_Volumes\n");
    var line = "Grasshopper Player: AV_Volumes runs AV_Volumes (Get Geometry, Volume, Context Print), solution expired: True, document objects: 3\nAV_Volumes: Success\n";
    Assert.Equal(2, Regex.Matches(output, Regex.Escape(line)).Count);
  }
}
