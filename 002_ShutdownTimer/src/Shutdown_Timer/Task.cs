namespace Shutdown_Timer
{
    /// <summary>
    /// One task of the list: the module it watches, up to three values and the minutes the
    /// condition must hold.
    /// </summary>
    public class Task
    {
        public string Module { get; set; }
        public string FirstValue { get; set; }
        public string SecondValue { get; set; }
        public string ThirdValue { get; set; }
        public int Minutes { get; set; }
        public string Status { get; set; }
    }
}
