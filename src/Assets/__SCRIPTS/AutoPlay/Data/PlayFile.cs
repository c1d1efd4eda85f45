/*
 * Manages plain-text play files in Unity's persistent data folder. A single temp file receives a
 * recording line by line, and is copied under a chosen name to keep it. Saved files can be listed,
 * deleted and read back as steps. Every file starts with an eight-line header framed by two lines
 * of asterisks, and the readers rely on that frame: HasTempPlay counts lines past it, and
 * ReadAllSteps returns only lines after the second border.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.AutoPlay
{
    public static class PlayFile
    {
        private const string TEMP_FILE = "temp.hw";

        public static bool HasTempPlay()
        {
            string fullPath = Path.Combine(Application.persistentDataPath,  TEMP_FILE);
            
            var fileInfo = new FileInfo(fullPath);
            // True only when the temp file holds more than the eight header lines that
            // OpenNewTempFile writes, that is, at least one recorded step. An empty or header-only
            // file counts as nothing to save.
            return fileInfo.Exists
                   && fileInfo.Length > 0 
                   && File.ReadLines(fullPath).Count() > 8;
        }

        public static void CleanTempFile()
        {
            string fullPath = Path.Combine(Application.persistentDataPath,  TEMP_FILE);
            
            // CreateText creates or truncates the file, so this leaves the temp file empty.
            using (StreamWriter writer = File.CreateText(fullPath))
            {
                writer.Flush();
                writer.Close();
            }
        }

        public static void OpenNewTempFile(string scene, string battleName, string battleVersion)
        {
            string fullPath = Path.Combine(Application.persistentDataPath,  TEMP_FILE);
            
            // Replaces any previous temp content. The header is exactly eight lines, which
            // HasTempPlay's line count depends on.
            using (StreamWriter writer = File.CreateText(fullPath))
            {
                writer.WriteLine("******************************");
                writer.WriteLine("Highwater - Autoplay");
                writer.WriteLine("Version: 0");
                writer.WriteLine("Scene: " + scene);
                writer.WriteLine("Battle name: " + battleName);
                writer.WriteLine("Battle version: " + battleVersion);
                writer.WriteLine(string.Format("Time: {0:dd.MM.yyyy HH:mm}", System.DateTime.Now));
                writer.WriteLine("******************************");
                writer.Close();
            }
        }

        public static void WriteLineTemp(string line)
        {
            string fullPath = Path.Combine(Application.persistentDataPath,  TEMP_FILE);
            
            using (StreamWriter writer = File.AppendText(fullPath))
            {
                writer.WriteLine(line);
                writer.Close();
            }
        }

        public static void Save(string fileName)
        {
            string tempFile = Path.Combine(Application.persistentDataPath, TEMP_FILE);
            string saveFile = Path.Combine(Application.persistentDataPath, fileName);
            
            // This overload has no overwrite flag and throws if a file with that name already
            // exists. The temp file itself is left in place.
            File.Copy(tempFile, saveFile);
        }

        public static List<string> GetAllSaves()
        {

            List<string> result = new List<string>();
            
            if (Directory.Exists(Application.persistentDataPath))
            {
                var saveDirectory = new DirectoryInfo(Application.persistentDataPath);
                // Filters by the .hw extension, so callers of Save must append it. The temp file
                // shares that extension and is skipped by exact name.
                FileInfo[] filesInDir = saveDirectory.GetFiles("*.hw");

                foreach (FileInfo foundFile in filesInDir)
                {
                    if (TEMP_FILE.Equals(foundFile.Name))
                    {
                        continue;
                    }
                    result.Add(foundFile.Name);
                }
            }
            else
            {
                Directory.CreateDirectory(Application.persistentDataPath);
            }

            return result;
        }

        public static void Delete(string fileName)
        {
            File.Delete(Path.Combine(Application.persistentDataPath, fileName));
        }

        /// <summary>
        /// A line starting with '*' is a border and is never returned, and other lines are kept
        /// only after two borders. With the header OpenNewTempFile writes, the title, version,
        /// scene, battle and time lines sit between the borders and are dropped. Every line after
        /// the second border is returned as a step.
        /// </summary>
        public static List<string> ReadAllSteps(string fileName)
        {
            List<string> steps = new List<string>();
            
            using StreamReader reader = File.OpenText(Path.Combine(Application.persistentDataPath, fileName));
            
            string currentLine;
            int headerBorderCounter = 0;
            while ((currentLine = reader.ReadLine()) != null)
            {
                if (currentLine.StartsWith("*"))
                {
                    headerBorderCounter++;
                    continue;
                }

                if (headerBorderCounter >= 2)
                {
                    steps.Add(currentLine);
                }
            }
            
            return steps;
        }
    }
}
