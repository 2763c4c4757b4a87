// Stand-in for the code protector's start-up hook that LicenseValidator calls. It does nothing and
// touches no licence state: the licence check stays as the program has it.
namespace jhnmOypoZh2o1ldsWO
{
    public static class StartupGuard
    {
        public static void Initialize()
        {
        }
    }
}
