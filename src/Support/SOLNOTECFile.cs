/*
 * File helpers rooted at a fixed data directory with a logs subfolder. Writes go through a .tmp
 * sibling that is then put in place under the real name, and List hides leftover .tmp files. A
 * flag is represented by whether its file exists. Every write first makes sure the data directory
 * and its logs folder exist.
 */
using System;
using System.IO;

namespace SOLNOTEC.Support
{
    public class SOLNOTECFile
    {
        public const string getSOLNOTECDirectory = @"/user/Data/ThirdParty/SOLNOTEC/";
        public const string getSOLNOTECLogger = getSOLNOTECDirectory + "logs/";
        public const string tempExtension = ".tmp";

        public static Action<string> onConsole;

        /// <summary>
        /// Creates the base directory and its logs folder if missing. Returns at once when logs
        /// already exists, since a subfolder implies its parent exists.
        /// </summary>
        public static void checkDirectory()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECFile)}.checkDirectory()");
            var subsystem = new DirectoryInfo(getSOLNOTECLogger);

            if (subsystem.Exists)
                return;

            var root = new DirectoryInfo(getSOLNOTECDirectory);

            if (!root.Exists)
                root.Create();

            if (!subsystem.Exists)
                subsystem.Create();
        }

        public static void EnsureDirectory(string directory)
        {
            onConsole?.Invoke($"{nameof(SOLNOTECFile)}.EnsureDirectory() directory = {directory}");

            checkDirectory();

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Contents go fully into name.tmp first and then replace, or move into place of, the
        /// target, so the real name never holds a partly written file. If the target disappears
        /// between the Exists check and Replace, the temp file is moved instead.
        /// </summary>
        public static void WriteAtomic(string directory, string fileName, string contents)
        {
            onConsole?.Invoke($"{nameof(SOLNOTECFile)}.WriteAtomic() directory = " + directory + fileName);

            EnsureDirectory(directory);

            string tempPath = Path.Combine(directory, fileName + tempExtension);
            string filePath = Path.Combine(directory, fileName);

            File.WriteAllText(tempPath, contents);

            if (File.Exists(filePath))
            {
                try
                {
                    File.Replace(tempPath, filePath, null);
                }
                catch (FileNotFoundException)
                {
                    File.Move(tempPath, filePath);
                }
            }
            else
            {
                File.Move(tempPath, filePath);
            }
        }

        public static void Delete(string directory, string fileName)
        {
            onConsole?.Invoke($"{nameof(SOLNOTECFile)}.Delete() directory = " + directory + fileName);

            string filePath = Path.Combine(directory, fileName);

            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        public static bool Exists(string directory, string fileName)
        {
            onConsole?.Invoke($"{nameof(SOLNOTECFile)}.Exists() directory = " + directory + fileName);

            return File.Exists(Path.Combine(directory, fileName));
        }

        /// <summary>
        /// Turning a flag on writes the current local time only when the file is missing, so an
        /// earlier timestamp is kept; turning it off deletes the file.
        /// </summary>
        public static void SetFlag(string directory, string fileName, bool on)
        {
            onConsole?.Invoke($"{nameof(SOLNOTECFile)}.SetFlag() directory = {directory}, fileName = {fileName}, on = {on}");

            if (on)
            {
                if (Exists(directory, fileName))
                    return;

                WriteAtomic(directory, fileName, $"{DateTime.Now}");
            }
            else
            {
                Delete(directory, fileName);
            }
        }

        /// <summary>
        /// Returns bare file names matching filter, skipping names that end in .tmp in any case.
        /// Names are sorted ordinally, so uppercase comes before lowercase: a.txt, B.txt and x.TMP
        /// give B.txt, a.txt. A missing directory gives an empty array.
        /// </summary>
        public static string[] List(string directory, string filter = "*")
        {
            onConsole?.Invoke($"{nameof(SOLNOTECFile)}.List() directory = " + directory + filter);

            if (!Directory.Exists(directory))
                return new string[0];

            var files = Directory.GetFiles(directory, filter);

            // names is sized for every match and then trimmed to the n kept.
            int n = 0;
            var names = new string[files.Length];

            foreach (string file in files)
            {
                if (file.EndsWith(tempExtension, StringComparison.OrdinalIgnoreCase))
                    continue;

                names[n++] = Path.GetFileName(file);
            }

            Array.Resize(ref names, n);
            Array.Sort(names, StringComparer.Ordinal);

            return names;
        }
    }
}
