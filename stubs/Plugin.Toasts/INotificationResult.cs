// Stand-in for the Plugin.Toasts package, which no registry here serves: the result of a
// notification that the user tapped.
namespace Plugin.Toasts
{
    public interface INotificationResult
    {
        int Id { get; }
    }
}
