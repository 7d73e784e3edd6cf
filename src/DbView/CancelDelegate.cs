/*
 * Declares a parameterless, void callback type used for cancel notifications.
 */
namespace DbView
{
    public delegate void CancelDelegate();
}
