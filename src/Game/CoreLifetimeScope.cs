using Unity.Entities;
using VContainer;
using VContainer.Unity;

namespace NORDEVEX
{
    // The program's start: builds the container that the systems resolve their services from, then creates the
    // default world with every system and resolves their services (as WorldContainer's
    // CreateECSWorld and EnableSystems do).
    public class CoreLifetimeScope : LifetimeScope
    {
        public static IObjectResolver SharedContainer;
        public static IObjectResolver RootContainer;

        protected override void Configure(IContainerBuilder builder)
        {
            builder.RegisterBuildCallback(container =>
            {
                SharedContainer = container;
                RootContainer = container;
                DefaultWorldInitialization.Initialize("GAME_WORLD", false);
                foreach (var system in World.DefaultGameObjectInjectionWorld.GetExistingSystem<SimulationSystemGroup>().Systems)
                {
                    if (system is IDynamicResolveSystem systemWithInit)
                    {
                        systemWithInit.Resolve();
                    }
                }
            });
        }
    }
}
