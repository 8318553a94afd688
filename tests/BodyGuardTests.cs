using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;

// Mission.Current, LogHelper's first folder and BodyGuardAbilities' statics are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the module through the stand-in as the game joins it, on a copy of Modules/General_s_Body_Guard/ in a
/// temporary game root.
/// </summary>
public class BodyGuardTests
{
    private const string Id = "General_s_Body_Guard";
    private static readonly string Module = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/Modules/" + Id + "/");

    static BodyGuardTests()
    {
        var repo = AppContext.BaseDirectory;
        while (!Directory.Exists(repo + "/Modules/" + Id)) repo = Path.GetDirectoryName(repo);
        foreach (var file in Directory.GetFiles(repo + "/Modules/" + Id, "*.xml", SearchOption.AllDirectories))
        {
            var copy = Module + Path.GetRelativePath(repo + "/Modules/" + Id, file);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }

        BasePath.Name = Module[..Module.IndexOf("Modules/")];
        MBSubModuleBase.Load(Id);
    }

    /// <summary>What act writes to the module's log of the day.</summary>
    private static string Logged(Action act)
    {
        var log = Module + $"Log/MW_{DateTime.Now:yyyy-MM-dd}.log";
        File.Delete(log);
        act();
        return File.Exists(log) ? File.ReadAllText(log) : "";
    }

    [Fact]
    public void LoadingTheModuleReadsConfigXml()
    {
        Assert.Contains("Fin lecture", Logged(() => MBSubModuleBase.Load(Id)));
    }
}
