/*
 * Test double for the file dialog service that returns the preset FileName with the first given
 * file type and ignores the owner and defaults; the type list must hold at least one entry, or
 * indexing it throws.
 */
using System.Collections.Generic;
using System.Waf.Applications.Services;

namespace Common.Services
{
  public class MockFileDialogService : IFileDialogService
  {
    public string FileName { get; set; }

    public FileDialogResult ShowOpenFileDialog(object owner, IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName)
    {
      return PrepareResult(fileTypes);
    }

    public FileDialogResult ShowSaveFileDialog(object owner, IEnumerable<FileType> fileTypes, FileType defaultFileType, string defaultFileName)
    {
      return PrepareResult(fileTypes);
    }

    private FileDialogResult PrepareResult(IEnumerable<FileType> fileTypes)
    {
      return new FileDialogResult(FileName, new List<FileType>(fileTypes)[0]);
    }

  }
}
