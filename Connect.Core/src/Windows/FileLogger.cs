/*
 * Writes formatted log lines to a file and rolls the file over past a size limit. Init first
 * shifts an existing file at the path and its numbered siblings up by one, deleting those whose
 * new number exceeds MaxRollingFiles, then opens a new writer. AddLogLine writes and flushes each
 * line, and once the character count exceeds MaxFileSize it calls Cleanup and Init to start a
 * fresh file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Connect.Tools.Extensions;
using Connect.Tools.Logging;

namespace Connect.Core.Windows
{
  /// <summary>
  /// Orders integers from largest to smallest, so the sorted dictionaries below list the highest
  /// file number first.
  /// </summary>
  internal class ReverseComparer : IComparer<int>
  {
    public int Compare(int x, int y)
    {
      if (x < y)
        return 1;
      else if (x == y)
        return 0;
      else if (x > y)
        return -1;
      else
        return 0;
    }
  }

  public class FileLoggger : AbstractLogAppender
  {
    private string _filePath;
    private StreamWriter _writer;
    private int _actFileSize;

    private ILog _logger = LogManager.GetLogger(typeof(FileLoggger));

    private ReverseComparer _comparer = new ReverseComparer();

    public FileLoggger(string path, int maxFiles, int maxFileSize)
    {
      _filePath = path;
      MaxRollingFiles = maxFiles;
      MaxFileSize = maxFileSize;
    }

    public string FilePath
    {
      get { return _filePath; }
      // Changing the path reopens the file only when a writer is open; otherwise the new path is
      // used by the next Init.
      set
      {
        _filePath = value;
        if (_writer != null)
        {
          Cleanup();
          Init();
        }
      }
    }

    public int MaxRollingFiles { get; set; }

    public int MaxFileSize { get; set; }

    public override void AddLogLine(LogEntry entry)
    {
      LogEntryWindows le = new LogEntryWindows(entry);
      // Shorten typename log to have a better looking output.
      String logTypeName = entry.TypeName;
      // Keeps the type name column exactly 20 characters wide: a 25-character name becomes its
      // first 17 characters plus "...", and an 8-character name is padded with 12 spaces.
      if (logTypeName.Length > 20)
      {
        logTypeName = logTypeName.Substring(0, 17) + "...";
      }
      if (logTypeName.Length < 20)
      {
        logTypeName = logTypeName.PadRight(20, ' ');
      }

      StringBuilder strWrite = new StringBuilder();
      if (entry.Exception != null)
      {
        strWrite.Append(le.TimeString + " " + logTypeName +
          string.Format("{0, -7} ", "(" + entry.LogLevel + ")") +
          entry.Message + " " + entry.Exception.Message);
      }
      else
      {
        strWrite.Append(le.TimeString + " " + logTypeName +
          string.Format("{0, -7} ", "(" + entry.LogLevel + ")") + entry.Message);
      }
      string str = strWrite.ToString();
      // A failed write or flush is swallowed, and the line's length still counts toward the file
      // size.
      try
      {
        _writer.WriteLine(strWrite.ToString());
      }
      catch
      {
      }
      _actFileSize += str.Length;
      try
      {
        _writer.Flush();
      }
      catch
      {
      }
      // Past the limit, Cleanup closes the file and Init, finding it still present, rolls it to
      // number 1 and opens a fresh file at the same path.
      if (_actFileSize > MaxFileSize)
      {
        Cleanup();
        Init();
      }
    }

    public override void Init()
    {
      try
      {
        if (!string.IsNullOrEmpty(Path.GetDirectoryName(_filePath)) && !Directory.Exists(Path.GetDirectoryName(_filePath)))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
        }
        // StreamWriter would overwrite an existing file, so the file is first moved aside by the
        // rolling below.
        if (File.Exists(_filePath))
        {
          _filePath = CreateNewFilePath(_filePath);
        }
        _writer = new StreamWriter(_filePath);
        _actFileSize = 0;
        Initialized = true;
      }
      catch (Exception e)
      {
        _logger.Debug("Init error", e);
        throw;
      }
    }

    public override void Cleanup()
    {
      if (_writer != null)
      {
        try
        {
          _writer.Close();
          _writer.Dispose();
          _writer = null;
        }
        catch
        {
        }
      }
    }

    public override string Name
    {
      get { return "FileLogger"; }
    }

    /// <summary>
    /// The path itself is returned, because after the shifting no file is left at it unless its
    /// rename failed.
    /// </summary>
    private string CreateNewFilePath(string oldPath)
    {
      SortedDictionary<int, string> list = GetSortedFileList(oldPath);
      list = ReorderFiles(list);
      RenameAndDelete(Path.GetFileNameWithoutExtension(oldPath), list);
      return oldPath; //Path now free for instansiation of new log file.
    }

    /// <summary>
    /// With MaxRollingFiles 3 and app.log, app1.log, app2.log and app3.log present, the keys arrive
    /// as 4, 3, 2, 1. App3.log is deleted, then each other file moves up one number. Going from the
    /// highest number first frees each target name before a file is renamed into it.
    /// </summary>
    private void RenameAndDelete(string baseName, SortedDictionary<int, string> list)
    {
      foreach (KeyValuePair<int, string> kvp in list)
      {
        string dir;
        string fileBaseName;
        string ext;
        SplitFilePath(kvp.Value, out dir, out fileBaseName, out ext);
        string oldPath = kvp.Value;
        string newPath = dir + baseName + kvp.Key.ToString() + ext;
        if (kvp.Key > MaxRollingFiles)
        {
          SafeDelete(oldPath);
        }
        else
        {
          SafeRename(oldPath, newPath);
        }
      }
    }

    /// <summary>
    /// Adds one to every number while keeping the descending order, which gives each file its new
    /// number.
    /// </summary>
    private SortedDictionary<int, string> ReorderFiles(SortedDictionary<int, string> fileList)
    {
      SortedDictionary<int, string> reordered = new SortedDictionary<int, string>(_comparer);
      foreach (KeyValuePair<int, string> kvp in fileList)
      {
        reordered.Add(kvp.Key + 1, kvp.Value);
      }
      return reordered;
    }

    /// <summary>
    /// Collects the files in the path's directory whose names are the base name, then anything,
    /// then the extension, keyed by the number after the base name.
    /// </summary>
    private SortedDictionary<int, string> GetSortedFileList(string path)
    {
      SortedDictionary<int, string> list = new SortedDictionary<int, string>(_comparer);
      string dir;
      string baseName;
      string ext;
      SplitFilePath(path, out dir, out baseName, out ext);
      string[] files =Directory.GetFiles(dir, baseName + "*" + ext);
      foreach (string file in files)
      {
        string fileBase=Path.GetFileNameWithoutExtension(file);
        string versionString = fileBase.Substring(baseName.Length, fileBase.Length - baseName.Length);
        // The unnumbered file gets number 0; names whose remainder is not an integer are skipped.
        if (versionString == "") 
          versionString = "0";
        int version;
        if (!int.TryParse(versionString, out version))
          continue;
        list.Add(version, file);
      }
      return list;
    }

    private void SplitFilePath(string path, out string dir, out string baseName, out string extension)
    {
      dir = Path.GetDirectoryName(path);
      // An empty directory becomes ".", so the directory prefix built below is never empty.
      if (dir == "")
        dir = ".";
      dir = dir + Path.DirectorySeparatorChar;
      baseName = Path.GetFileNameWithoutExtension(path);
      extension = Path.GetExtension(path);
    }

    private void SafeDelete(string path)
    {
      try
      {
        File.Delete(path);
      }
      catch(Exception e)
      {
        _logger.Debug("Error deleting " + path, e);
      }
    }

    private void SafeRename(string oldPath, string newPath)
    {
      try
      {
        File.Move(oldPath, newPath);
      }
      catch(Exception e)
      {
        _logger.Debug("Error renaming " + oldPath + " to " + newPath, e);
      }
    }



  }
}
