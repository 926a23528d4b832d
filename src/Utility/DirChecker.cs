using System.IO;

namespace KIWIMonitor.Utility
{
    public static class DirChecker
    {
        /// <summary>Создаёт папку, если её нет; false, если её нельзя создать.</summary>
        public static bool CheckDirPath(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
