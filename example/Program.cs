// Does the game's part: loads the module from the repository root and plays one battle through it.
// Arguments: [mission type: FieldBattle, Siege, NoTeamAI...] [hour] [hero level]
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

// Loads the module from the working directory, opens a mission from the optional arguments and
// prints what the module does to the hero's guards. It ticks once with the hero under AI and once
// under the player. Next it hands the first guard's formation to the AI while the hero stands 30
// away, and a 7.5 s tick shows whether the formation is taken back. A 250 hit and the hero's
// removal then show the guards' states, followed by today's module log.
BasePath.Name = Directory.GetCurrentDirectory() + "/";
MBSubModuleBase.Load("General_s_Body_Guard");

// Case-insensitive, so "siege" works; an unknown name throws.
var type = args.Length > 0 ? Enum.Parse<Mission.MissionTeamAITypeEnum>(args[0], true)
    : Mission.MissionTeamAITypeEnum.FieldBattle;
var hour = args.Length > 1 ? float.Parse(args[1]) : 22;
var level = args.Length > 2 ? int.Parse(args[2]) : 10;
var mission = Mission.Open(type, hour, level, Agent.ControllerType.AI);
var hero = Agent.Main;
mission.Tick(0.1f);
// Counts every agent but one, the hero, as a guard.
Console.WriteLine($"{type} at {hour}h, level {level} hero under AI: {mission.Agents.Count - 1} guards");
hero.Controller = Agent.ControllerType.Player;
mission.Tick(0.1f);
var guards = mission.Agents.Where(a => a != hero).ToList();
Console.WriteLine($"Hero under the player: {guards.Count} guards");

foreach (var g in guards)
    Console.WriteLine($"{g.Character.StringId}: health {g.Health}/{g.HealthLimit}, {g.State}, formation " +
                      $"{g.Formation?.Index}, {g.Position.Distance(hero.Position):0.00} from the hero, flames: " +
                      string.Join(" ", g.AgentVisuals.GetSkeleton().Components.Select(c =>
                          $"{c.Component.Name} on bone {c.Bone} at {c.Component.Frame.origin.z:0.0}")));

if (guards.Count > 0)
{
    var formation = guards[0].Formation;
    formation.IsAIControlled = true;
    hero.Position = new Vec3(30, 0, 0);
    mission.Tick(7.5f);
    Console.WriteLine($"AI took the guards, hero 30 away, 7.5 s later: formation under " +
                      $"{(formation.IsAIControlled ? "AI" : "player")}, following the hero: " +
                      $"{formation.MovementOrder?.FollowedAgent == hero}");
    mission.Hit(guards[0], 250);
    Console.WriteLine($"{guards[0].Character.StringId} hit for 250: health {guards[0].Health}, {guards[0].State}");
}

mission.Remove(hero);
Console.WriteLine("Hero removed: " + string.Join(", ", guards.Select(g => $"{g.Character.StringId} {g.State}")));
Console.WriteLine("Module log of the day:");
foreach (var line in File.ReadAllLines($"{BasePath.Name}Modules/General_s_Body_Guard/Log/MW_{DateTime.Now:yyyy-MM-dd}.log"))
    Console.WriteLine("  " + line);
