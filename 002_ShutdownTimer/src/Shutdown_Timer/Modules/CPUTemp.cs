using System.Globalization;
using GetCoreTempInfoNET;

namespace Shutdown_Timer.Modules
{
    /// <summary>
    /// Reports the highest core temperature read from Core Temp, about once a second.
    /// </summary>
    internal class CPUTemp : MonitorModule
    {
        private readonly CoreTempInfo coreTemp = new CoreTempInfo();

        public CPUTemp(IDataReceiver receiver) : base(receiver)
        {
        }

        /// <summary>
        /// Reads Core Temp now and returns the TjMax of the first CPU, or 0 when it cannot be read.
        /// </summary>
        public uint GetTjMax()
        {
            lock (coreTemp)
            {
                if (coreTemp.GetData() && coreTemp.TjMax.Length > 0)
                {
                    return coreTemp.TjMax[0];
                }
            }
            return 0;
        }

        protected override void Report()
        {
            float temperature = 0;
            bool haveValue = false;
            bool fahrenheit;
            lock (coreTemp)
            {
                if (!coreTemp.GetData() || coreTemp.CoreCount == 0)
                {
                    return;
                }
                float[] temps = coreTemp.Temperatures;
                for (int i = 0; i < temps.Length; i++)
                {
                    float value = temps[i];
                    if (coreTemp.IsDeltaToTjMax)
                    {
                        // The value is the distance to the TjMax of this core's CPU.
                        value = coreTemp.TjMax[i / (int)coreTemp.CoreCount] - value;
                    }
                    if (!haveValue || value > temperature)
                    {
                        temperature = value;
                        haveValue = true;
                    }
                }
                fahrenheit = coreTemp.IsFahrenheit;
            }

            // Reported outside the lock: the receiver waits for the UI thread, which may be asking
            // GetTjMax.
            if (haveValue)
            {
                receiver.ChangeCput(temperature.ToString("0.#", CultureInfo.CurrentCulture), fahrenheit ? "F" : "C");
            }
        }
    }
}
