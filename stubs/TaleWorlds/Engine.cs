// Stand-in for the game's TaleWorlds.Engine: nothing is drawn; attached effects are only kept.
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
    public class Scene
    {
        public float TimeOfDay { get; set; }
    }

    public class GameEntity { }

    public class ParticleSystem
    {
        public string Name { get; private set; }
        public GameEntity Entity { get; private set; }
        public MatrixFrame Frame { get; private set; }

        public static ParticleSystem CreateParticleSystemAttachedToEntity(string name, GameEntity entity,
            ref MatrixFrame frame) => new ParticleSystem {Name = name, Entity = entity, Frame = frame};
    }

    public class Skeleton
    {
        public List<(int Bone, ParticleSystem Component)> Components { get; } =
            new List<(int Bone, ParticleSystem Component)>();

        /// <summary>
        /// Only records the pair; unlike the engine, nothing is attached to a bone or shown.
        /// </summary>
        public void AddComponentToBone(int boneIndex, ParticleSystem component) =>
            Components.Add((boneIndex, component));
    }

    public class MBAgentVisuals
    {
        private readonly Skeleton _skeleton = new Skeleton();

        public Skeleton GetSkeleton() => _skeleton;
    }
}
