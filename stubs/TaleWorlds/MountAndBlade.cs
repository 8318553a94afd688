// Stand-in for the game's TaleWorlds.MountAndBlade: only the members the module calls, plus the calls the game
// itself makes (MBSubModuleBase.Load, Mission.Open, Tick, Hit, Remove) for example/ and the tests.
// No AI, movement or physics runs: agents stay where they are put.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        private static readonly Dictionary<string, MBSubModuleBase> Loaded = new Dictionary<string, MBSubModuleBase>();

        protected internal virtual void OnSubModuleLoad() { }

        public virtual void OnMissionBehaviourInitialize(Mission mission) { }

        /// <summary>
        /// Host side: reads Modules/id/SubModule.xml under BasePath.Name, puts the troops of its Xmls into the
        /// object manager, then creates its SubModuleClassType and loads it; a second load replaces the first.
        /// </summary>
        public static MBSubModuleBase Load(string id)
        {
            var dir = BasePath.Name + "Modules/" + id + "/";
            var manifest = XDocument.Load(dir + "SubModule.xml");
            foreach (var xml in manifest.Descendants("XmlName"))
            foreach (var troop in XDocument.Load(dir + "ModuleData/" + (string) xml.Attribute("path") + ".xml")
                         .Descendants("NPCCharacter"))
                Game.Current.ObjectManager.Register(new BasicCharacterObject
                {
                    StringId = (string) troop.Attribute("id"), Level = (int) troop.Attribute("level"),
                    Weapon = new WeaponStatsData {WeaponLength = (int) troop.Element("Weapon").Attribute("length")}
                });

            string Value(string name) => (string) manifest.Descendants(name).First().Attribute("value");
            var type = Assembly.Load(Path.GetFileNameWithoutExtension(Value("DLLName")))
                .GetType(Value("SubModuleClassType"), true);
            var module = Loaded[id] = (MBSubModuleBase) Activator.CreateInstance(type);
            module.OnSubModuleLoad();
            return module;
        }

        internal static IEnumerable<MBSubModuleBase> Modules => Loaded.Values;
    }

    public abstract class MissionBehaviour
    {
        public virtual void OnMissionTick(float dt) { }

        public virtual void OnScoreHit(Agent affectedAgent, Agent affectorAgent, int affectorWeaponKind,
            bool isBlocked, float damage, float movementSpeedDamageModifier, float hitDistance,
            AgentAttackType attackType, float shotDifficulty, int weaponCurrentUsageIndex) { }

        public virtual void OnEarlyAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState,
            KillingBlow blow) { }
    }

    public abstract class MissionLogic : MissionBehaviour { }

    public class Mission
    {
        public enum MissionTeamAITypeEnum { NoTeamAI, FieldBattle, Siege }

        public static Mission Current { get; private set; }
        public Scene Scene { get; } = new Scene();
        public MissionTeamAITypeEnum MissionTeamAIType { get; private set; }
        public Team PlayerTeam { get; } = new Team();
        public List<MissionBehaviour> MissionBehaviours { get; } = new List<MissionBehaviour>();
        public List<Agent> Agents { get; } = new List<Agent>();
        public float CurrentTime { get; private set; }
        internal Agent MainAgent;

        public void AddMissionBehaviour(MissionBehaviour behaviour) => MissionBehaviours.Add(behaviour);

        /// <summary>
        /// Ignores spawnFromAgentVisuals and formationTroopCount and only wraps the build data in
        /// an Agent added to Agents; the game also creates the agent in the scene with its
        /// equipment and visuals.
        /// </summary>
        public Agent SpawnAgent(AgentBuildData data, bool spawnFromAgentVisuals, int formationTroopCount)
        {
            var agent = new Agent(data);
            Agents.Add(agent);
            return agent;
        }

        /// <summary>Places a formation's troops; here they already stand where they were spawned.</summary>
        public void SpawnFormation(Formation formation, int troopCount, bool withHorses, bool isMounted,
            bool isReinforcement) { }

        /// <summary>Host side: opens a mission at an hour with the player's hero, then starts each loaded module.</summary>
        public static Mission Open(MissionTeamAITypeEnum type, float hour, int heroLevel,
            Agent.ControllerType controller)
        {
            Current = new Mission {MissionTeamAIType = type};
            Current.Scene.TimeOfDay = hour;
            var hero = new BasicCharacterObject {StringId = "main_hero", Level = heroLevel};
            Current.MainAgent = Current.SpawnAgent(
                new AgentBuildData(hero).InitialFrame(new MatrixFrame(Mat3.Identity, new Vec3())), false, 1);
            Current.MainAgent.Controller = controller;
            foreach (var module in MBSubModuleBase.Modules) module.OnMissionBehaviourInitialize(Current);
            return Current;
        }

        public void Tick(float dt)
        {
            CurrentTime += dt;
            foreach (var behaviour in MissionBehaviours) behaviour.OnMissionTick(dt);
        }

        public void Hit(Agent agent, float damage)
        {
            // Health may fall to or below zero without the agent dying or its state changing,
            // unlike the game, which kills an agent at zero health; only the behaviours react.
            agent.Health -= damage;
            foreach (var behaviour in MissionBehaviours)
                behaviour.OnScoreHit(agent, null, 0, false, damage, 0, 0, AgentAttackType.Standard, 0, 0);
        }

        public void Remove(Agent agent)
        {
            foreach (var behaviour in MissionBehaviours)
                behaviour.OnEarlyAgentRemoved(agent, null, AgentState.Killed, new KillingBlow());
            agent.State = AgentState.Killed;
            agent.Formation = null;
            if (agent == MainAgent) MainAgent = null;
        }
    }

    public class AgentBuildData
    {
        internal readonly BasicCharacterObject _character;
        internal IAgentOriginBase _origin;
        internal BodyProperties _bodyProperties;
        internal Formation _formation;
        internal MatrixFrame _frame;

        public AgentBuildData(BasicCharacterObject character) => _character = character;

        // Horses, weapons, armour, team and banner are not modelled.
        public AgentBuildData NoHorses(bool noHorses) => this;
        public AgentBuildData NoWeapons(bool noWeapons) => this;
        public AgentBuildData NoArmor(bool noArmor) => this;
        public AgentBuildData Team(Team team) => this;
        public AgentBuildData Banner(Banner banner) => this;

        public AgentBuildData TroopOrigin(IAgentOriginBase origin)
        {
            _origin = origin;
            return this;
        }

        public AgentBuildData BodyProperties(BodyProperties bodyProperties)
        {
            _bodyProperties = bodyProperties;
            return this;
        }

        public AgentBuildData Formation(Formation formation)
        {
            _formation = formation;
            return this;
        }

        public AgentBuildData InitialFrame(MatrixFrame frame)
        {
            _frame = frame;
            return this;
        }
    }

    public class Agent
    {
        public enum ControllerType { AI, Player }
        public enum HandIndex { MainHand }

        private float _health = 100;
        public MatrixFrame Frame;

        internal Agent(AgentBuildData data)
        {
            Character = data._character;
            Origin = data._origin;
            BodyPropertiesValue = data._bodyProperties;
            Formation = data._formation;
            Frame = data._frame;
        }

        public static Agent Main => Mission.Current?.MainAgent;
        public BasicCharacterObject Character { get; }
        public IAgentOriginBase Origin { get; }
        public BodyProperties BodyPropertiesValue { get; }
        public AgentState State { get; set; }
        public float HealthLimit { get; set; } = 100;

        /// <summary>Never above HealthLimit.</summary>
        public float Health
        {
            get => _health;
            set => _health = Math.Min(value, HealthLimit);
        }

        public Vec3 Position
        {
            get => Frame.origin;
            set => Frame.origin = value;
        }

        public Vec3 LookDirection => Frame.rotation.f;
        public Formation Formation { get; set; }
        /// <summary>
        /// Fixed true, so mounts are never told apart; the game gives false for horses.
        /// </summary>
        public bool IsHuman => true;
        public ControllerType Controller { get; set; }
        public MissionWeapon WieldedWeapon { get; private set; }
        public MBAgentVisuals AgentVisuals { get; } = new MBAgentVisuals();

        public bool IsActive() => State == AgentState.Active;

        public void WieldInitialWeapons() => WieldedWeapon = new MissionWeapon(Character.Weapon);

        // A stand-in troop carries its one weapon in the first slot.
        public EquipmentIndex GetWieldedItemIndex(HandIndex hand) => EquipmentIndex.WeaponItemBeginSlot;

        /// <summary>
        /// A new empty entity on every call, whatever the slot; the game returns the entity of the
        /// item in that slot.
        /// </summary>
        public GameEntity GetWeaponEntityFromEquipmentSlot(EquipmentIndex slot) => new GameEntity();

        // The stand-in runs no AI, so watch states and driven properties change nothing.
        public void SetWatchState(AgentAIStateFlagComponent.WatchState state) { }

        public void SetAgentDrivenPropertyValueFromConsole(DrivenProperty property, float value) { }
    }

    public class AgentAIStateFlagComponent
    {
        public enum WatchState { Alarmed }
    }

    public struct KillingBlow { }

    public enum AgentAttackType { Standard }

    public class Team
    {
        public Banner Banner { get; } = new Banner();

        public IEnumerable<Formation> FormationsIncludingSpecialAndEmpty { get; } =
            Enumerable.Range(0, 8).Select(i => new Formation(i)).ToList();
    }

    public class Formation
    {
        public Formation(int index) => Index = index;

        public int Index { get; }
        public bool IsAIControlled { get; set; }
        public MovementOrder MovementOrder { get; set; }
        public ArrangementOrder ArrangementOrder { get; set; }
        public int CountOfUnits => Mission.Current.Agents.Count(a => a.Formation == this);
    }

    public class MovementOrder
    {
        public Agent FollowedAgent { get; private set; }

        public static MovementOrder MovementOrderFollow(Agent agent) => new MovementOrder {FollowedAgent = agent};
    }

    public class ArrangementOrder
    {
        public static readonly ArrangementOrder ArrangementOrderLoose = new ArrangementOrder();
    }

    /// <summary>Counts on the mission's time from its creation.</summary>
    public class MissionTimer
    {
        private readonly float _duration;
        private float _start = Mission.Current.CurrentTime;

        public MissionTimer(float duration) => _duration = duration;

        public bool Check(bool reset)
        {
            if (Mission.Current.CurrentTime - _start < _duration) return false;
            if (reset) _start = Mission.Current.CurrentTime;
            return true;
        }
    }
}
