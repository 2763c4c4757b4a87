using System.Resources;

namespace Shutdown_Timer.LocalResources
{
    /// <summary>
    /// The program's texts, kept in LangResources.resx.
    /// </summary>
    internal static class LangResources
    {
        public static readonly ResourceManager ResourceManager = new ResourceManager("Shutdown_Timer.LocalResources.LangResources", typeof(LangResources).Assembly);
    }
}
