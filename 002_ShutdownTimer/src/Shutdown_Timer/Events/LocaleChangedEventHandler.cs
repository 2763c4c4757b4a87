/*
 * Signature for handlers that receive the raising object and a LocaleChangedEventArgs.
 */
namespace Shutdown_Timer.Events
{
    public delegate void LocaleChangedEventHander(object sender, LocaleChangedEventArgs e);
}
