/*
 * Declares the settings view model contract: folder paths, command-line arguments, a save command
 * and a SaveSettingsEvent for listeners.
 */
using System;
using System.Windows.Input;

namespace Common.Settings
{
    public interface ISettingsViewModel
    {
        string AppDataFolder { get; set; }
        string LibraryFolder { get; set; }
        ICommand SaveSettingsCommand { get; set; }
        string[] CommandLineArgs { get; set; }
        event EventHandler SaveSettingsEvent;
    }
}
