// Stand-in for the designer SDK's ExtendedVisualStateManager (Microsoft.Expression.Interactions),
// which is not served here. It is a plain VisualStateManager; GoToElementState hands on to the
// framework's own.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Core")]

namespace Microsoft.Expression.Interactivity.Core
{
    public class ExtendedVisualStateManager : VisualStateManager
    {
        public static new bool GoToElementState(FrameworkElement root, string stateName, bool useTransitions)
        {
            return VisualStateManager.GoToElementState(root, stateName, useTransitions);
        }
    }
}
