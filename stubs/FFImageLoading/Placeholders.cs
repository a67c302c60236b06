// Stand-in for FFImageLoading's core: namespaces the app imports without using anything from them.
namespace FFImageLoading.Helpers { public static class __Placeholder_FFImageLoadingHelpers { } }
namespace FFImageLoading.Extensions { public static class __Placeholder_FFImageLoadingExtensions { } }
namespace FFImageLoading.Views { public static class __Placeholder_FFImageLoadingViews { } }
