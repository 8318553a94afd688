// Stand-in for the game's TaleWorlds.Core and TaleWorlds.ObjectSystem: only the members the module calls;
// the host's module loading fills the object manager.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class Game
    {
        public static Game Current { get; } = new Game();
        public Monster HumanMonster { get; } = new Monster();
        public MBObjectManager ObjectManager { get; } = new MBObjectManager();
    }

    public class Monster
    {
        public int MainHandItemBoneIndex => 1;
        public int OffHandItemBoneIndex => 2;
    }

    /// <summary>A troop as its NPCCharacter data gives it.</summary>
    public class BasicCharacterObject
    {
        public string StringId { get; set; }
        public int Level { get; set; }
        public WeaponStatsData Weapon { get; set; }
    }

    public struct WeaponStatsData
    {
        public int WeaponLength;
    }

    public struct MissionWeapon
    {
        private readonly WeaponStatsData[] _stats;

        public MissionWeapon(WeaponStatsData stats) => _stats = new[] {stats};

        public WeaponStatsData[] GetWeaponStatsData() => _stats;
    }

    public class InformationMessage
    {
        public InformationMessage(string information, Color color)
        {
            Information = information;
            Color = color;
        }

        public string Information { get; }
        public Color Color { get; }
    }

    public static class InformationManager
    {
        /// <summary>
        /// Prints only the text to the console and ignores the colour; the game shows the message
        /// in its on-screen log instead.
        /// </summary>
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
    }

    public enum AgentState { Active, Routed, Killed }

    public enum DrivenProperty { TopSpeedReachDuration }

    public enum EquipmentIndex { Weapon0, WeaponItemBeginSlot = Weapon0, Weapon1 }

    public struct BodyProperties { }

    public class Banner { }

    public interface IAgentOriginBase { }
}

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectManager
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public T GetObject<T>(string id) where T : class => _objects.TryGetValue(id, out var o) ? o as T : null;

        internal void Register(BasicCharacterObject troop) => _objects[troop.StringId] = troop;
    }
}
