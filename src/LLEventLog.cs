namespace RallaTor.Controls
{
	using System;
	using System.IO;

	/// <summary>
	/// Writes timestamped lines to one file per log name in the log folder; instances share one lock,
	/// so several DALs and threads may write at once.
	/// </summary>
	public class LLEventLog
	{
		static object writeLock = new object();
		string logDir;

		public LLEventLog(string logDir)
		{
			this.logDir = logDir;
		}

		public void WriteLog(string logName, string message)
		{
			lock (writeLock)
			{
				File.AppendAllText(Path.Combine(this.logDir, logName + ".log"),
					DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
			}
		}

		public void WriteLog(Exception e)
		{
			this.WriteLog("ERRORS", e.ToString());
		}
	}
}
