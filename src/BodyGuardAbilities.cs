/*
 * Spawns a squad of escort troops around the player's hero in field battles and sieges and keeps
 * them following him. On the first tick where the player controls the main agent, an empty player
 * formation is claimed, guards are spawned into it and a follow order is given. After that, a
 * repeating timer checks whether any guard has strayed and gives the order again. Guards rout when
 * badly hurt or when the hero is removed, and at night one guard type carries a burning weapon.
 * BodyGardsAll holds every spawned guard and is shared by the tick, the survey and the removal
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Debug = TaleWorlds.Library.Debug;

namespace General_s_Body_Guard
{
    internal class BodyGuardAbilities : MissionLogic
    {
        /// <summary>
        /// Static, so all instances share it, and each new mission overwrites it with the value
        /// passed to the constructor.
        /// </summary>
        private static ConfigParam config;
        /// <summary>
        /// Static flag recomputed every tick; true only in field battles and sieges.
        /// </summary>
        private static bool _MissionOk;
        private static readonly Random Rnd = new Random();
        /// <summary>
        /// Set by each SpawningGuard call from the scene's time of day, and read again when the
        /// formation is spawned.
        /// </summary>
        private bool _Night;
        private MissionTimer SurveyTimer;
        /// <summary>
        /// Turns the periodic survey on; it is set after guards spawn and cleared once the guard
        /// list is found empty.
        /// </summary>
        private bool CheckBG;
        private List<Agent> BodyGardsAll = new List<Agent>();
        /// <summary>
        /// Starts true so the first guard spawned gets the first troop type; it is cleared after
        /// that one use.
        /// </summary>
        private bool BodyGardBanner = true;
        private Formation BodyguardFormation;
        /// <summary>
        /// Guards the one-time setup in OnMissionTick. It is set even when no empty formation was
        /// found, so setup is not retried.
        /// </summary>
        private bool formationOK;

        public BodyGuardAbilities(ConfigParam skills)
        {
            config = skills;
        }

        #region Weapon_Lightning

        /// <summary>
        /// Attaches burning particle emitters along the weapon in the given slot. They go on the
        /// main-hand bone for the first weapon slot and on the off-hand bone for any other slot.
        /// Nothing happens when the skeleton is null.
        /// </summary>
        private void WeaponOnFire(Agent agent, EquipmentIndex wpnIndex, Skeleton skl, int flameSteps)
        {
            var wpnEntity = agent.GetWeaponEntityFromEquipmentSlot(wpnIndex);
            if (skl != null)
            {
                // Only lengths past six tenths get flames, one emitter per tenth; a length of 100
                // gives 10 flame steps and emitters at heights 0.6 to 0.9.
                for (int j = 6; j < flameSteps; j++)
                {
                    var elevate = new MatrixFrame(Mat3.Identity, Vec3.Zero).Elevate(j * 0.1f);
                    var psys = ParticleSystem.CreateParticleSystemAttachedToEntity(
                        "psys_game_burning_agent", wpnEntity, ref elevate);
                    if (wpnIndex == EquipmentIndex.WeaponItemBeginSlot)
                        skl.AddComponentToBone(Game.Current.HumanMonster.MainHandItemBoneIndex, psys);
                    else
                        skl.AddComponentToBone(Game.Current.HumanMonster.OffHandItemBoneIndex, psys);
                }
            }
        }

        private void WeaponLightning(Agent agent)
        {
            // Wields the starting loadout first so WieldedWeapon and the main-hand index refer to
            // a real item.
            agent.WieldInitialWeapons();
            var wpn = agent.WieldedWeapon;
            var Skl = agent.AgentVisuals.GetSkeleton();
            // Weapon length in tenths, rounded half to even: a length of 95 gives 10 steps, and a
            // length of 85 gives 8.
            var flameSteps = (int) Math.Round(wpn.GetWeaponStatsData()[0].WeaponLength / 10f);
            WeaponOnFire(agent, agent.GetWieldedItemIndex(Agent.HandIndex.MainHand), Skl, flameSteps);
        }

        #endregion

        #region Body_Guard

        private void SpawningGuard()
        {
            try
            {
                // Index 0 is the special guard and indexes 1 to 4 the common one, so a random pick
                // gives the special type one time in five.
                var troopGuards = new[]
                {
                    "BodyGuards_Cavalry",
                    "BodyGuards_Hussard",
                    "BodyGuards_Hussard",
                    "BodyGuards_Hussard",
                    "BodyGuards_Hussard"
                };

                var timeOfDay = Mission.Current.Scene.TimeOfDay;

                // Hours strictly between 4 and 21 count as day; 4.0 and 21.0 themselves count as
                // night.
                if (timeOfDay > 4 && timeOfDay < 21)
                    _Night = false;
                else
                    _Night = true;

                if (_Night) troopGuards[0] = "BodyGuards_torch";

                // Next(0, 5) returns 0 to 4; the first guard of each instance is forced to index
                // 0.
                var pick = Rnd.Next(0, 5);
                if (BodyGardBanner)
                {
                    pick = 0;
                    BodyGardBanner = false;
                }

                var MainHero = Agent.Main;
                // Horses are dropped in sieges. Guards join the player's team and the bodyguard
                // formation, copy the hero's origin and body properties, and appear 0.75 units
                // behind him, facing the way he faces.
                var agentBuildData = new AgentBuildData(
                        Game.Current.ObjectManager.GetObject<BasicCharacterObject>(troopGuards[pick])).NoHorses(
                        Mission.Current.MissionTeamAIType == Mission.MissionTeamAITypeEnum.Siege)
                    .NoWeapons(false).NoArmor(false).Team(Mission.Current.PlayerTeam).TroopOrigin(MainHero.Origin)
                    .Banner(Mission.Current.PlayerTeam.Banner).BodyProperties(MainHero.BodyPropertiesValue)
                    .Formation(BodyguardFormation).InitialFrame(
                        new MatrixFrame
                        {
                            origin = MainHero.Position + MainHero.LookDirection * 0.75f * -1,
                            rotation = MainHero.Frame.rotation
                        });

                var agent = Mission.Current.SpawnAgent(agentBuildData, false, 1);
                agent.SetWatchState(AgentAIStateFlagComponent.WatchState.Alarmed);
                agent.State = AgentState.Active;
                // OnScoreHit routs guards once health falls below 34 percent of this limit, that
                // is under 102.
                agent.HealthLimit = 300;
                agent.Health = 300;
                agent.SetAgentDrivenPropertyValueFromConsole(DrivenProperty.TopSpeedReachDuration, 0.9f);
                // Only the night-time torch guard gets the flaming weapon.
                if (_Night && pick == 0) WeaponLightning(agent);

                // Only guards that spawned without throwing are tracked.
                BodyGardsAll.Add(agent);
            }
            catch (Exception ee)
            {
                // Logged with the "*" path, so the message goes to whichever log folder LogHelper
                // first received.
                LogHelper.WriteToFile(ee.Message, "SpawningGuards", "*");
            }
        }

        /// <summary>
        /// Points the guard formation at the hero in a loose arrangement. A player-controlled
        /// formation is always given the order again. An AI-controlled one is taken back from the
        /// AI, except in sieges, where it is left as it is.
        /// </summary>
        private void FormationOrga()
        {
            if (!BodyguardFormation.IsAIControlled)
            {
                BodyguardFormation.MovementOrder = MovementOrder.MovementOrderFollow(Agent.Main);
                BodyguardFormation.ArrangementOrder = ArrangementOrder.ArrangementOrderLoose;
            }
            else
            {
                if (Mission.Current.MissionTeamAIType != Mission.MissionTeamAITypeEnum.Siege)
                {
                    BodyguardFormation.IsAIControlled = false;
                    BodyguardFormation.MovementOrder = MovementOrder.MovementOrderFollow(Agent.Main);
                    BodyguardFormation.ArrangementOrder = ArrangementOrder.ArrangementOrderLoose;
                }
            }
        }

        /// <summary>
        /// Drops null and inactive guards from the list. As soon as one active guard is farther
        /// than distLim from the hero, it gives the follow order once and stops, so later guards
        /// are not examined on that pass.
        /// </summary>
        private void BodyGardSurvey(float distLim)
        {
            if (Agent.Main == null) return;

            BodyGardsAll.RemoveAll(item => item is null);

            // Iterates a copy so guards can be removed from the list inside the loop.
            foreach (var agent in BodyGardsAll.ToList())
            {
                if (agent.IsActive())
                {
                    if (agent.Position.Distance(Agent.Main.Position) > distLim)
                    {
                        FormationOrga();
                        return;
                    }
                }
                else
                {
                    BodyGardsAll.Remove(agent);
                }
            }
        }

        /// <summary>
        /// Claims the last empty formation of the player's team, because the loop keeps
        /// overwriting. It spawns guards into that formation before giving the order, so the order
        /// covers them.
        /// </summary>
        private void IniBodyGuardFormation()
        {
            foreach (var formation in Mission.Current.PlayerTeam.FormationsIncludingSpecialAndEmpty)
                if (formation.CountOfUnits == 0)
                    BodyguardFormation = formation;
            if (BodyguardFormation != null)
            {
                BodyguardFormation.IsAIControlled = false;
                BodyGardSurveyInit();
                FormationOrga();
            }

            formationOK = true;
        }

        private void BodyGardSurveyInit()
        {
            // Two guards plus one per three hero levels: a level 10 hero gets 10 / 3 + 2 = 5.
            var guardCount = Agent.Main.Character.Level / 3 + 2;
            for (var j = 0; j < guardCount; j++) SpawningGuard();

            CheckBG = true;
            // Interval of 7.3 used by the survey check in OnMissionTick.
            SurveyTimer = new MissionTimer(7.3f);
            // _Night here holds the value set by the last SpawningGuard call.
            Mission.Current.SpawnFormation(BodyguardFormation, guardCount, true, !_Night, false);
            // Shows the real count, which is below guardCount when spawns threw.
            InformationManager.DisplayMessage(new InformationMessage(
                $"Added {BodyGardsAll.Count} BodyGuards", Colors.Yellow));
        }

        #endregion

        #region Main_event

        public override void OnEarlyAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState,
            KillingBlow blow)
        {
            base.OnEarlyAgentRemoved(affectedAgent, affectorAgent, agentState, blow);
            // When the hero is removed, every active guard is detached from its formation and
            // routed.
            if (affectedAgent == Agent.Main)
                foreach (var agent in BodyGardsAll)
                {
                    if (agent == null || !agent.IsActive()) continue;
                    agent.Formation = null;
                    agent.State = AgentState.Routed;
                }
        }

        public override void OnScoreHit(Agent affectedAgent, Agent affectorAgent, int affectorWeaponKind,
            bool isBlocked,
            float damage, float movementSpeedDamageModifier, float hitDistance, AgentAttackType attackType,
            float shotDifficulty, int weaponCurrentUsageIndex)
        {
            base.OnScoreHit(affectedAgent, affectorAgent, affectorWeaponKind, isBlocked, damage,
                movementSpeedDamageModifier, hitDistance, attackType, shotDifficulty, weaponCurrentUsageIndex);

            if (affectedAgent == null) return;

            if (!affectedAgent.IsHuman) return;
            // Matches any human whose troop id contains this text. With the 300 limit, a health of
            // 101 triggers the rout and 102 does not.
            if (affectedAgent.Character.StringId.Contains("BodyGuards") &&
                affectedAgent.Health < affectedAgent.HealthLimit * 0.34f)
            {
                affectedAgent.Formation = null;
                affectedAgent.State = AgentState.Routed;
            }
        }

        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            _MissionOk = Mission.Current.MissionTeamAIType == Mission.MissionTeamAITypeEnum.FieldBattle ||
                         Mission.Current.MissionTeamAIType == Mission.MissionTeamAITypeEnum.Siege;

            if (!_MissionOk) return;
            if (Agent.Main == null) return;
            // Setup waits until the player actually controls the hero, then runs once. The tick
            // ends there, so the survey starts on a later tick.
            if (Agent.Main.Controller == Agent.ControllerType.Player && !formationOK)
            {
                IniBodyGuardFormation();
                return;
            }

            if (!CheckBG) return;
            // CheckBG, which is true at this point, is passed to the timer check; the survey uses
            // a distance of 20.
            if (SurveyTimer.Check(CheckBG))
            {
                // An empty list turns the survey off for the rest of the mission.
                if (BodyGardsAll.Count > 0)
                    BodyGardSurvey(20);
                else
                    CheckBG = false;
            }
        }

        #endregion
    }
}
