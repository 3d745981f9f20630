/*
 * Holds application settings and is exported through MEF under a named contract. The constructor
 * sets default app-data and library folder paths and keeps the command-line arguments without the
 * executable path. The save command only raises SaveSettingsEvent, so a subscriber does the actual
 * saving.
 */
using System;
using System.IO;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;

namespace Common.Settings
{
    [Export("SettingsViewModel", typeof(SettingsViewModel))]
    public class SettingsViewModel : ISettingsViewModel
    {
        public SettingsViewModel()
        {
            AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Draravo", "ViBox");
            // The event is raised with a null sender and null args; with no subscriber the command
            // does nothing.
            SaveSettingsCommand = new DelegateCommand(() => { if(SaveSettingsEvent != null) SaveSettingsEvent(null, null); });
            LibraryFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ViBox");

            var cmdArgs = Environment.GetCommandLineArgs();

            // Element 0 is the program itself, so CommandLineArgs stays null when no further
            // arguments were passed.
            if (cmdArgs.Length > 1)
            {
                int count = cmdArgs.Length - 1;
                CommandLineArgs = new string[count];
                Array.Copy(cmdArgs, 1, CommandLineArgs, 0, count);
            }
        }
	
        public string AppDataFolder { get; set; }
        public string LibraryFolder { get; set; }

        public ICommand SaveSettingsCommand { get; set; }
        public string[] CommandLineArgs { get; set; }

        public event EventHandler SaveSettingsEvent;
    }
}
