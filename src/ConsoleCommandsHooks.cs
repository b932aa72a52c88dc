/*
 * Hooks the control panel calls after it changes a setting.
 */
using AllaVia.Utils;

namespace AllaVia
{
    public static class ConsoleCommandsHooks
    {
        public static void SaveConfigFile()
        {
            Config.Save();
        }
    }
}
