/*
 * Entry point and shared state: Main loads the settings and, when Language.txt exists in the
 * working directory, the language texts, then runs the main window. The static fields are read and
 * written by the forms, and Stopped can also be read through IsStopped.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace SocialMediaPhoneExtractor
{
    public static class Program
    {
        public static Languages LanguagesManager = new Languages();
        public static Settings AppSettings = new Settings();
        public static bool IsDemoVersion = true;
        /// <summary>
        /// Set by Stop, cleared when a search starts.
        /// </summary>
        public static bool Stopped = false;

        public static bool IsStopped()
        {
            return Stopped;
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            AppSettings = Settings.Load();
            if (File.Exists("Language.txt"))
                LanguagesManager.InitFields("Language.txt");
            Application.Run(new MainForm());
        }
    }
}
