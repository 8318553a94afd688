/*
 * Appends timestamped lines to a daily log file named MW_ plus the yyyy-MM-dd date, creating the
 * folder and the file when they are absent. The first call that passes a real folder fixes it, and
 * later calls pass "*" to reuse it.
 */
using System;
using System.IO;

namespace General_s_Body_Guard
{
    public class LogHelper
    {
        private static string thePath = "*";

        public static void WriteToFile(string errorMessage, string className, string optioPath = "*")
        {
            var now = DateTime.Now;
            var date = $"{now:yyyy-MM-dd}";

            var FileName = string.Format("MW_{0}.log", date);
            FileName = FileName.Replace("/", "-");

            if (thePath == "*")
                thePath = optioPath;

            // The folder and file name are joined directly, so the folder must end with a
            // separator, as SubModule's path does.
            var path = string.Format("{0}{1}", thePath, FileName);

            if (!Directory.Exists(thePath)) Directory.CreateDirectory(thePath);

            if (!File.Exists(path)) File.Create(path).Close();

            using (var writer = new StreamWriter(path, true))
            {
                writer.WriteLine(string.Format("[{0} ON {1}] : {2}", DateTime.Now, className, errorMessage));
            }
        }
    }
}
