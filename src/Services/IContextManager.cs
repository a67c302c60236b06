/*
 * Contract for closing the most recently opened context menu.
 */
namespace ChatPointX.Services
{
    public interface IContextManager
    {
        void CloseLastContextMenu();
    }
}
