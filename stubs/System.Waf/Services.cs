// Stand-in for the WPF Application Framework (System.Waf), which no package registry serves:
// only the members that the project's files use.
using System.Collections.Generic;

namespace System.Waf.Applications.Services
{
    public class FileType
    {
        public FileType(string description, string fileExtension)
        {
            Description = description;
            FileExtension = fileExtension;
        }

        public string Description { get; private set; }

        public string FileExtension { get; private set; }
    }

    public class FileDialogResult
    {
        public FileDialogResult()
        {
        }

        public FileDialogResult(string fileName, FileType selectedFileType)
        {
            FileName = fileName;
            SelectedFileType = selectedFileType;
        }

        public string FileName { get; private set; }

        public FileType SelectedFileType { get; private set; }

        /// <summary>
        /// True only when a file was chosen.
        /// </summary>
        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(FileName); }
        }
    }

    public interface IFileDialogService
    {
        FileDialogResult ShowOpenFileDialog(object owner, IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName);

        FileDialogResult ShowSaveFileDialog(object owner, IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName);
    }

    public static class FileDialogServiceExtensions
    {
        /// <summary>
        /// An open dialog without owner that offers the one file type.
        /// </summary>
        public static FileDialogResult ShowOpenFileDialog(this IFileDialogService service, FileType fileType)
        {
            return service.ShowOpenFileDialog(null, new[] { fileType }, fileType, null);
        }
    }

    public interface IMessageService
    {
        void ShowMessage(object owner, string message);

        void ShowWarning(object owner, string message);

        void ShowError(object owner, string message);

        bool? ShowQuestion(object owner, string message);

        bool ShowYesNoQuestion(object owner, string message);
    }
}
