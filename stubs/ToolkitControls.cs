// Stand-ins for the WPF control toolkit's DatePicker and Calendar (Microsoft.Windows.Controls),
// which is not served here: the framework's own controls under the toolkit's names.
namespace Microsoft.Windows.Controls
{
    public class DatePicker : System.Windows.Controls.DatePicker
    {
    }

    public class Calendar : System.Windows.Controls.Calendar
    {
    }
}
