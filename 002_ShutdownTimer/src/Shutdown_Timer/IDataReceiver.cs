/*
 * Contract for receiving monitored readings as strings; the temperature callback also takes a
 * temperature type.
 */
namespace Shutdown_Timer
{
    public interface IDataReceiver
    {
        void ChangeCpuUsage(string data);
        void ChangeMemUsage(string data);
        void ChangeIdleTime(string data);
        void ChangeCput(string data, string tempType);
    }
}
