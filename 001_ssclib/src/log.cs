/*
 * Writes timestamped lines to a per-instance text file in the Logs folder under
 * common_var.pthData, and can raise OnShowMessageEvent so a UI can display the message. The
 * constructor creates the folder and deletes any earlier file with that name, so each instance
 * starts a fresh log. Appends from all instances share one static lock, every failure is swallowed
 * so logging never throws to its caller, and a disabled instance does nothing.
 */
using System;
using System.IO;
using System.Text;

namespace ssclib
{
  public class log
  {
    /// <summary>
    /// Because the lock is static, appends are serialized across all instances, including two logs
    /// that point at the same file.
    /// </summary>
    private static readonly object SyncWriteObj = new object();
    private bool logEnabled = true;
    private bool logShowMessageBox;
    private string logFileName = "Unknown-log.txt";
    private string logFolderPath;
    private string logFilePath;

    public delegate void logShowMsgCallback(string title, string msg,
      common_const.mbIconType icon, common_const.mbButtonsType buttons, double x, double y, object owner);

    public event logShowMsgCallback OnShowMessageEvent;

    public log(string fileName, bool showMessageBox, bool enabled = true)
    {
      logEnabled = enabled;
      logFileName = fileName;
      logShowMessageBox = showMessageBox;

      // pthData is concatenated directly, so it must end with a path separator.
      logFolderPath = common_var.pthData + "Logs\\";
      logFilePath = Path.Combine(logFolderPath, logFileName);

      CheckFileRecreate();
    }

    // пишет в лог sml, значения опций
    public void WriteOptions()
    {
      WriteStr("IsWine = " + common_var.isWine.ToString(), false);
    }

    // пересоздание файла лога
    private void CheckFileRecreate()
    {
      if (!logEnabled)
        return;

      try
      {
        if (!Directory.Exists(logFolderPath))
        {
          Directory.CreateDirectory(logFolderPath);
        }

        // The old file is deleted rather than emptied, and the first append creates it again.
        if (!File.Exists(logFilePath)) return;
        File.Delete(logFilePath);
      }
      catch
      {
        // ignored
      }
    }

    public void Write(Exception ex, bool AShowDialog = true)
    {
      if (!logEnabled)
        return;

      try
      {
        // Each line names the type and method where the exception was raised; when TargetSite is
        // null, those parts are left empty.
        string text = string.Format("{0:dd.MM.yyy HH:mm:ss.fff} | [{1}.{2}()] {3}\r\n", DateTime.Now,
          ex.TargetSite?.DeclaringType, ex.TargetSite?.Name, ex.Message);

        lock (SyncWriteObj)
        {
          File.AppendAllText(logFilePath, text, Encoding.UTF8);
        }

        // A dialog is shown only when the instance allows it, the caller asks for it and a handler
        // is attached; it is placed at 0,0 with no owner.
        if (logShowMessageBox && AShowDialog && OnShowMessageEvent != null)
        {
          OnShowMessageEvent?.Invoke(" Error!", ex.Message,
            common_const.mbIconType.mbiWarning, common_const.mbButtonsType.mbbOK, 0, 0, null);
        }
      }
      catch
      {
        // ignored
      }
    }


    public void WriteStr(string AStr, bool AShowDialog = true)
    {
      if (!logEnabled)
        return;

      try
      {
        string text = string.Format("{0:dd.MM.yyy HH:mm:ss.fff} | {1}\r\n", DateTime.Now, AStr);

        lock (SyncWriteObj)
        {
          File.AppendAllText(logFilePath, text, Encoding.UTF8);
        }

        if (logShowMessageBox && AShowDialog && OnShowMessageEvent != null)
        {
          OnShowMessageEvent?.Invoke(" Information", AStr,
            common_const.mbIconType.mbiInfo, common_const.mbButtonsType.mbbOK, 0, 0, null);
        }
      }
      catch
      {
        // ignored
      }
    }


    /// <summary>
    /// This overload has no per-call switch: it shows the message whenever the instance allows
    /// dialogs, and passes the position and owner window on to the handler.
    /// </summary>
    public void WriteStr(string AStr, double x, double y, object ownWindow)
    {
      if (!logEnabled)
        return;

      try
      {
        string text = string.Format("{0:dd.MM.yyy HH:mm:ss.fff} | {1}\r\n", DateTime.Now, AStr);

        lock (SyncWriteObj)
        {
          File.AppendAllText(logFilePath, text, Encoding.UTF8);
        }

        if (OnShowMessageEvent != null && logShowMessageBox)
        {
          OnShowMessageEvent?.Invoke(" Information", AStr,
            common_const.mbIconType.mbiInfo, common_const.mbButtonsType.mbbOK, x, y, ownWindow);
        }
      }
      catch
      {
        // ignored
      }
    }
  }
}
