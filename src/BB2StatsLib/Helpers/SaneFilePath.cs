using System.Text;

namespace BB2StatsLib.Helpers
{
    public static class SaneFilePath
    {
        /// <summary>
        /// Makes a league name or game id safe to stand in a file name and a URL path:
        /// every character that is not a letter, digit, '-' or '_' becomes '_'.
        /// </summary>
        public static string CreateSafePath(string name)
        {
            StringBuilder safe = new StringBuilder(name);
            for (int i = 0; i < safe.Length; i++)
            {
                if (!char.IsLetterOrDigit(safe[i]) && safe[i] != '-' && safe[i] != '_')
                {
                    safe[i] = '_';
                }
            }
            return safe.ToString();
        }
    }
}
