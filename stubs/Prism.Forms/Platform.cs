// Stand-in for Prism.Forms' IPlatformInitializer: the platform head registers its services through it.
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
