using System;

namespace Shutdown_Timer.Events
{
    /// <summary>
    /// Arguments of LocaleChangedEventHander.
    /// </summary>
    public class LocaleChangedEventArgs : EventArgs
    {
    }
}
