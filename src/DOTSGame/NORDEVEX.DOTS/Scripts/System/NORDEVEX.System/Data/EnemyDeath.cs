/*
 * ECS component tracking an enemy's death playback: frame count, current frame and playback speed,
 * a sink frame and timer, and flags for keep-alive, dead prefab and sinking.
 */
using Unity.Entities;

namespace NORDEVEX
{
    [GenerateAuthoringComponent]
    public struct EnemyDeathComponent : IComponentData
    {
        public EnemyID enemyID;
        public float frameCount;
        public float currentFrame;
        public float playbackSpeed;
        public float sinkFrame;
        public float sinkTimer;

        public bool keepAlive;
        public bool isDeadPrefab;
        public bool sinkActive;
    }
}
