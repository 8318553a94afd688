using System.Reflection;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using Xunit;
using static TaleWorlds.MountAndBlade.Mission.MissionTeamAITypeEnum;

// Mission.Current, LogHelper's first folder and BodyGuardAbilities' statics are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the module through the stand-in as the game joins it, on a copy of Modules/General_s_Body_Guard/ in a
/// temporary game root.
/// </summary>
public class BodyGuardTests
{
    private const string Id = "General_s_Body_Guard";
    /// <summary>
    /// A new GUID folder per run keeps copies apart from earlier runs; Module ends with "/" so
    /// relative names can be appended directly.
    /// </summary>
    private static readonly string Module = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "/Modules/" + Id + "/");

    static BodyGuardTests()
    {
        var repo = AppContext.BaseDirectory;
        while (!Directory.Exists(repo + "/Modules/" + Id)) repo = Path.GetDirectoryName(repo);
        // Only .xml files are copied, keeping their layout under the module folder.
        foreach (var file in Directory.GetFiles(repo + "/Modules/" + Id, "*.xml", SearchOption.AllDirectories))
        {
            var copy = Module + Path.GetRelativePath(repo + "/Modules/" + Id, file);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }

        // Cuts Module just before "Modules/", leaving the temporary root with its trailing
        // separator, which Load prepends to "Modules/".
        BasePath.Name = Module[..Module.IndexOf("Modules/")];
        MBSubModuleBase.Load(Id);
    }

    /// <summary>What act writes to the module's log of the day.</summary>
    private static string Logged(Action act)
    {
        // Deleting first means the result holds only what act wrote; no file afterwards gives an
        // empty string.
        var log = Module + $"Log/MW_{DateTime.Now:yyyy-MM-dd}.log";
        File.Delete(log);
        act();
        return File.Exists(log) ? File.ReadAllText(log) : "";
    }

    /// <summary>Opens a mission with a level 10 hero and advances it once; the squad spawns if it qualifies.</summary>
    private static Mission Battle(Mission.MissionTeamAITypeEnum type = FieldBattle, float hour = 12,
        Agent.ControllerType controller = Agent.ControllerType.Player)
    {
        var mission = Mission.Open(type, hour, 10, controller);
        mission.Tick(0.1f);
        return mission;
    }

    /// <summary>
    /// Mission.Open spawns the hero first, so every later agent counts as a guard here.
    /// </summary>
    private static List<Agent> Guards(Mission mission) => mission.Agents.Skip(1).ToList();

    [Fact]
    public void LoadingTheModuleReadsConfigXml()
    {
        Assert.Contains("Fin lecture", Logged(() => MBSubModuleBase.Load(Id)));
    }

    [Fact]
    public void WithoutConfigXmlTheModuleRunsOnDefaultsWithDebugOutputOn()
    {
        // Renaming hides config.xml from the module; the finally block puts it back and reloads,
        // so later tests get the configuration again even when an assert fails.
        File.Move(Module + "config.xml", Module + "config.off");
        try
        {
            Assert.Contains("General opening error", Logged(() => MBSubModuleBase.Load(Id)));
            Assert.Contains("<< Mission start >>", Logged(() => Mission.Open(FieldBattle, 12, 10, Agent.ControllerType.AI)));
        }
        finally
        {
            File.Move(Module + "config.off", Module + "config.xml");
            MBSubModuleBase.Load(Id);
        }
    }

    [Fact]
    public void EveryMissionGetsTheBehaviour()
    {
        // Single also asserts that exactly one behaviour was added, even in a NoTeamAI mission.
        Assert.Equal("BodyGuardAbilities", Battle(NoTeamAI).MissionBehaviours.Single().GetType().Name);
    }

    [Fact]
    public void ADaytimeFieldBattleGivesTheHeroASquad()
    {
        // Captures console output, where the stub's DisplayMessage prints the module's messages.
        var output = new StringWriter();
        Console.SetOut(output);
        var mission = Battle();
        var guards = Guards(mission);
        // The last of the team's eight formations, index 7.
        var formation = mission.PlayerTeam.FormationsIncludingSpecialAndEmpty.Last();

        Assert.Contains("Added 5 BodyGuards", output.ToString());
        Assert.Equal(5, guards.Count);
        Assert.Equal("BodyGuards_Cavalry", guards[0].Character.StringId);
        Assert.All(guards, g => Assert.Same(formation, g.Formation));
        Assert.All(guards, g => Assert.Equal(300, g.Health));
        // The third argument is a precision: y must equal -0.75 at three decimals.
        Assert.All(guards, g => Assert.Equal(-0.75f, g.Position.y, 3));
        Assert.Same(Agent.Main, formation.MovementOrder.FollowedAgent);
        Assert.Same(ArrangementOrder.ArrangementOrderLoose, formation.ArrangementOrder);
    }

    [Fact]
    public void NoSquadUnderTheAiOutsideBattlesOrWithoutAnEmptyFormation()
    {
        Assert.Empty(Guards(Battle(controller: Agent.ControllerType.AI)));
        Assert.Empty(Guards(Battle(NoTeamAI)));

        // One filler per formation fills all eight before the first tick, so with the hero there
        // are 9 agents. Freeing a formation before the second tick still leaves 9, so no squad is
        // added on a later tick either.
        var mission = Mission.Open(FieldBattle, 12, 10, Agent.ControllerType.Player);
        var fillers = mission.PlayerTeam.FormationsIncludingSpecialAndEmpty.Select(f => mission.SpawnAgent(
            new AgentBuildData(Agent.Main.Character).Formation(f), false, 1)).ToList();
        mission.Tick(0.1f);
        fillers[0].Formation = null;
        mission.Tick(0.1f);
        Assert.Equal(9, mission.Agents.Count);
    }

    [Fact]
    public void AtNightTheTorchBearerCarriesFlamesAlongItsWeapon()
    {
        var guards = Guards(Battle(hour: 22));
        var flames = guards[0].AgentVisuals.GetSkeleton().Components;

        Assert.Equal("BodyGuards_torch", guards[0].Character.StringId);
        // The torch is 100 long in ModuleData: flames at 0.6 to 0.9.
        Assert.Equal(new[] {0.6f, 0.7f, 0.8f, 0.9f}, flames.Select(c => (float) Math.Round(c.Component.Frame.origin.z, 2)));
        Assert.All(flames, c => Assert.Equal(("psys_game_burning_agent", Game.Current.HumanMonster.MainHandItemBoneIndex),
            (c.Component.Name, c.Bone)));
        Assert.All(guards.Where(g => g.Character.StringId != "BodyGuards_torch"),
            g => Assert.Empty(g.AgentVisuals.GetSkeleton().Components));
    }

    [Fact]
    public void TheSurveyTakesAStrayFormationBackOutsideSiegesAndStopsWithNoGuardLeft()
    {
        // Hands a guard formation to the AI and clears its order, the state the later ticks check
        // for.
        Formation TakenByTheAi(Mission mission)
        {
            var formation = Guards(mission)[0].Formation;
            formation.IsAIControlled = true;
            formation.MovementOrder = null;
            return formation;
        }

        var siege = Battle(Siege);
        var besieged = TakenByTheAi(siege);
        // The hero is 30 from the origin where the guards stand, yet in a siege the 7.5 s tick
        // must leave the formation with the AI.
        Agent.Main.Position = new Vec3(30, 0, 0);
        siege.Tick(7.5f);
        Assert.True(besieged.IsAIControlled);
        Assert.Null(besieged.MovementOrder);

        var battle = Battle();
        var formation = TakenByTheAi(battle);
        // With the hero still at the origin, this tick leaves the formation with the AI.
        battle.Tick(7.5f);
        Assert.True(formation.IsAIControlled);
        Agent.Main.Position = new Vec3(30, 0, 0);
        // Mission time goes 0.1, 7.6, 12.6, 15.1 s: the move made at 7.6 is undone only at 15.1,
        // 7.5 s later, not at 12.6.
        battle.Tick(5);
        Assert.True(formation.IsAIControlled);
        battle.Tick(2.5f);
        Assert.False(formation.IsAIControlled);
        Assert.Same(Agent.Main, formation.MovementOrder.FollowedAgent);

        // After every guard is removed and two 7.5 s ticks pass, the private CheckBG field is read
        // by reflection, so renaming it breaks this test.
        Guards(battle).ForEach(battle.Remove);
        battle.Tick(7.5f);
        battle.Tick(7.5f);
        var behaviour = battle.MissionBehaviours.Single();
        Assert.False((bool) behaviour.GetType().GetField("CheckBG", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(behaviour));
    }

    [Fact]
    public void WhenTheHeroFallsEveryLivingGuardRouts()
    {
        var mission = Battle();
        var guards = Guards(mission);
        // The guard removed first stays Killed; the hero's removal routs only the others, and
        // every formation ends up null.
        mission.Remove(guards[0]);
        mission.Remove(Agent.Main);

        Assert.Equal(AgentState.Killed, guards[0].State);
        Assert.All(guards.Skip(1), g => Assert.Equal(AgentState.Routed, g.State));
        Assert.All(guards, g => Assert.Null(g.Formation));
    }

    [Fact]
    public void AGuardRoutsOnlyBelowAThirdOfItsHealth()
    {
        var mission = Battle();
        var guards = Guards(mission);
        // With 300 health, 250 leaves 50, under a third (100), and routs; 150 leaves 150, so that
        // guard stays active.
        mission.Hit(guards[0], 250);
        mission.Hit(guards[1], 150);

        Assert.Equal(AgentState.Routed, guards[0].State);
        Assert.Null(guards[0].Formation);
        Assert.Equal(AgentState.Active, guards[1].State);
        Assert.NotNull(guards[1].Formation);
    }
}
