/*
 * Builds the dependency container for the game. It registers two assets loaded from Resources and
 * every service as a singleton; most services are bound both to the interfaces they implement and
 * to their own class. When the container is built, the callback stores it in two static fields and
 * then initialises and enables the ECS systems through WorldContainer. The statics are set before
 * InitWorld runs, so code reached from InitWorld or EnableSystems can already read them.
 */
using UnityEngine;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX
{
    // The program's start: builds the container that the systems resolve their services from, then sets the world
    // going through WorldContainer, as the game does when the level starts.
    public class CoreLifetimeScope : LifetimeScope
    {
        /// <summary>
        /// Both fields end up holding the same container; they stay null until the build callback
        /// runs.
        /// </summary>
        public static IObjectResolver SharedContainer;
        public static IObjectResolver RootContainer;

        protected override void Configure(IContainerBuilder builder)
        {
            // The loaded assets themselves are registered, so every resolve of GameConfig or
            // EnemyManifest returns that one loaded object.
            builder.RegisterInstance(Resources.Load<GameConfig>("GameConfig"));
            builder.RegisterInstance(Resources.Load<EnemyManifest>("Manifests/EnemyDataManifest"));
            // AssetService and WorldContainer are bound only to their own class, so they can't be
            // resolved through an interface.
            builder.Register<AssetService>(Lifetime.Singleton);
            builder.Register<WorldContainer>(Lifetime.Singleton);
            // With AsImplementedInterfaces plus AsSelf, one singleton answers both kinds of
            // request. For example, Program resolves HeroSystemStat by class while a system may
            // take IHeroSystemStat, and both get the same object.
            builder.Register<HeroPositionProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<HeroSystemStat>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<GameStateProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<SpawnerManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<CharacterActor>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<ImpactSpawner>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<StageController>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<LevelLayoutProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<SoundPlayer>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<CharacterStatProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<DamageNumberProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<HeroMovementProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<CharacterControlModeProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<DOTweenECSCleaner>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<SharedLinkManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<MarkedEnemyManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<BreakablePropManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<BreakableEntityProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<EntityPropProvider>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            builder.Register<TrapManager>(Lifetime.Singleton).AsImplementedInterfaces().AsSelf();
            // Runs once, right after the container is built and before any code resolves from the
            // static fields.
            builder.RegisterBuildCallback(container =>
            {
                SharedContainer = container;
                RootContainer = container;
                var worldContainer = container.Resolve<WorldContainer>();
                // InitWorld comes before EnableSystems, so systems are switched on only once the
                // world has been set up.
                worldContainer.InitWorld();
                worldContainer.EnableSystems();
            });
        }
    }
}
