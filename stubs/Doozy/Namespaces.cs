// Stand-in for the UI-manager plug-in's namespaces (Doozy.Runtime.*): placeholders so the usings resolve; nothing in them is used.
namespace Doozy.Runtime.Signals
{
    internal static class Placeholder
    {
    }
}

namespace Doozy.Runtime.UIManager
{
    internal static class Placeholder
    {
    }
}

namespace Doozy.Runtime.UIManager.Containers
{
    internal static class Placeholder
    {
    }
}
