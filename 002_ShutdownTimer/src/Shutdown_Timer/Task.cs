namespace Shutdown_Timer
{
    /// <summary>
    /// One task of the list: the module it watches, up to three values and the minutes the
    /// condition must hold. The code reads it under three sets of names; each value is stored
    /// once and the other names forward to it.
    /// </summary>
    public class Task
    {
        public string Module { get; set; }
        public string FirstValue { get; set; }
        public string SecondValue { get; set; }
        public string ThirdValue { get; set; }
        public int Minutes { get; set; }
        public string Status { get; set; }

        public string ModuleName { get { return Module; } set { Module = value; } }
        public string Name { get { return Module; } set { Module = value; } }
        public string FirstVal { get { return FirstValue; } set { FirstValue = value; } }
        public string Condition { get { return FirstValue; } set { FirstValue = value; } }
        public string SecondVal { get { return SecondValue; } set { SecondValue = value; } }
        public string Value { get { return SecondValue; } set { SecondValue = value; } }
        public string ThirdVal { get { return ThirdValue; } set { ThirdValue = value; } }
    }
}
