/*
 * Runs files through a remote print service. JobsDispatcher keeps Job objects keyed by file path,
 * a collector thread starts NumThreads workers, and each worker takes an idle, eligible job from
 * GetNextJob and calls ProcessOneStep. A job moves from collected to archived (upload through the
 * WCF client) to uploaded (status polling) to finished, or to stopped on error. Finished and
 * stopped jobs are logged by AddError and removed, while any other outcome uses up an attempt and
 * sets a retry time. Event records gather in each job's events list and become semicolon-separated
 * lines in errors and the log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.Globalization;
using DropPrintCS.ServiceReference1;

namespace DropPrintCS
{
/// <summary>
/// Each read of Id returns the current number and advances it, so reads give 1, 2, 3 and so on;
/// Start seeds it from the registry and CollectFiles saves the next unused number back.
/// </summary>
internal static class ProcessId
{
	private static int _id = 1;

	internal static int Id
	{
		get { return _id++; }
		set { _id = value; }
	}


}

internal class Log
{
	/// <summary>
	/// Appends one line, creating the folder and file when needed; a blank path writes nothing and
	/// a folder that cannot be created skips the write. Errors while writing are not caught here.
	/// </summary>
	internal void AddRecord(string pathLog, string error)
	{
		bool bCreated = true;

		if (!(string.IsNullOrWhiteSpace(pathLog)))
		{
			string folder = Path.GetDirectoryName(pathLog);
			if (!(Directory.Exists(folder)))
			{
				try
				{
					// A bare file name has an empty folder, which Directory.Exists reports as
					// missing; creation is skipped, bCreated stays true and the file is written
					// relative to the current directory.
					if (!string.IsNullOrEmpty(folder))
					{
						Directory.CreateDirectory(folder);
					}
				}
				catch
				{
					bCreated = false;
				}
			}
			if (bCreated)
			{
				if (File.Exists(pathLog))
				{
					using (StreamWriter w = new StreamWriter(new FileStream(pathLog, FileMode.Append, FileAccess.Write)))
					{
						w.WriteLine(error);
					}
				}
				else
				{
					using (StreamWriter w = new StreamWriter(new FileStream(pathLog, FileMode.Create, FileAccess.Write)))
					{
						w.WriteLine(error);
					}
				}

			}
		}

	}
}


/// <summary>
/// One log entry; TypeMessage is 1 for errors and 2 for events in this code and is matched against
/// the dispatcher's LogType filter.
/// </summary>
internal class ErrorRecord
{
	internal int TypeMessage {get; set;}
	internal string DateTime {get; set;}
	internal string ErrorKeyword {get; set;}
	internal string ShortText {get; set;}
	internal string InFilePath {get;set;}
	internal string JobName {get;set;}
	internal int Id {get;set;}
	internal string Profile {get; set;}
	internal string ErrorMessage {get;set;}
	internal string Action {get; set;}
	internal string EndFolderPath {get; set;}

	internal string FullDescription
	{
		get
		{
			// An upload event for job 7 gives "[time];#7;EVENT;text;Ok;;C:\in\a.pdf;;;Default;"
			// when the job name and end folder are empty, since null and empty fields add nothing
			// between the separators.
			return "[" + DateTime
				+ "];#"
				+ Id + ";"
				+ ErrorKeyword + ";"
				+ ShortText + ";"
				+ ErrorMessage + ";"
				+ Action + ";"
				+ InFilePath + ";"
				+ EndFolderPath + ";"
				+ JobName + ";"
				+ Profile + ";"
				;
		}
	}
}

public class Job : IDisposable
{
	private int _maxAttempts = 0;

	/// <summary>
	/// Arguments for UploadJobEx8; the constructor defaults the strings to empty and Priority to 5.
	/// </summary>
	private class UploadJobData
	{
		internal string Ext { get; set; }
		internal string SettingsName { get; set; }
		internal int MaxPages { get; set; }
		internal string AdditionalOutput { get; set; }
		internal string Label { get; set; }
		internal string FilePath { get; set; }
		internal int Priority { get; set; }
		internal string GfiName { get; set; }

		internal UploadJobData()
		{
			Ext = "";
			SettingsName = "";
			AdditionalOutput = "";
			Priority = 5;
			GfiName = "";
		}
	}


	/// <summary>
	/// Earliest time GetNextJob may hand the job out again after an unfinished step.
	/// </summary>
	internal DateTime allowedStartTime;
	/// <summary>
	/// Shared between the job and the dispatcher threads; writers lock the list itself.
	/// </summary>
	internal List<ErrorRecord> events = new List<ErrorRecord>();
	/// <summary>
	/// Set by GetNextJob to the dispatcher's shared client; null makes the archived step report a
	/// connection failure.
	/// </summary>
	internal WSTService2Client client = null;

	internal string JobName { get; set; }
	internal int Id { get; set; }
	internal int SourceJob { get; set; }
	internal string InputFolder { get; set; }
	internal bool DeleteInFile { get; set; }
	internal string FilePath { get; set; }
	internal string CurrentFileName { get; set; }
	internal DateTime DateAndTime { get; set; }
	/// <summary>
	/// Zero or negative values read as 1 attempt.
	/// </summary>
	internal int MaxAttempts
	{
		get
		{
			if(_maxAttempts > 0)
			{
				return _maxAttempts;
			}
			return 1;
		}
		set {_maxAttempts = value; }
	}

	private int _waitingTime = 0;
	/// <summary>
	/// Seconds to wait before a retry; zero or negative values read as 10.
	/// </summary>
	internal int WaitingTime
	{
		get
		{
			if(_waitingTime > 0)
			{
			    return _waitingTime;
			}
			return 10;
		}
		set
		{
			_waitingTime = value;
		}
	}
	internal int CountAttempts { get; set; }
	/// <summary>
	/// Set only by a successful upload; GetStatus asks the service about this value.
	/// </summary>
	internal string JobGuId { get; set; }
	/// <summary>
	/// Seconds the uploaded step keeps polling before it treats the job as timed out.
	/// </summary>
	internal int ProcessingTimeout { get; set; }

	private void AddRecordToLog(int typeMessage, string errorKeyword, string shortText, string inFile, string jobName
		, string profile, string errorMessage, string action, string endFolder)
	{
		lock (events)
		{
			var newEvent = new ErrorRecord
			{
				TypeMessage = typeMessage,
				DateTime = System.DateTime.Now.ToString(CultureInfo.CurrentCulture),
				ErrorKeyword = errorKeyword,
				ShortText = shortText,
				InFilePath = inFile,
				JobName = jobName,
				Id = this.Id,
				Profile = profile,
				ErrorMessage = errorMessage,
				Action = action,
				EndFolderPath = endFolder
			};


			events.Add(newEvent);
		}
	}	

	/// <summary>
	/// Replaces each placeholder everywhere in the template, e.g. "%ORIGNAME%_%DATE%.%ORIGEXT%"
	/// with "C:\in\report.pdf" gives "report_yyyy.MM.dd.pdf" with today's date filled in, then
	/// optionally replaces disallowed characters.
	/// </summary>
	private string NewName(string fullName = "", string template = "", bool checkFileName = true, bool checkPath = false)
	{
		string[] arrKeys = { "%DATE%", "%TIME%", "%ORIGNAME%", "%ORIGEXT%", "%JOB_NAME%", "%PROFILE%" };

		string strResult = template;
		foreach (var key in arrKeys)
		{
			switch (key)
			{
				case "%DATE%":
					{
						strResult = strResult.Replace(key, System.DateTime.Now.ToString("yyyy.MM.dd"));
						continue;
					}
				case "%TIME%":
					{
						strResult = strResult.Replace(key, System.DateTime.Now.ToString("HH.mm.ss.fff"));
						continue;
					}
				case "%ORIGNAME%":
					{
						strResult = strResult.Replace(key, Path.GetFileNameWithoutExtension(fullName));
						continue;
					}
				case "%ORIGEXT%":
					{
						// The extension without its dot, so ".pdf" becomes "pdf".
						strResult = strResult.Replace(key, Path.GetExtension(fullName).Replace(".", ""));
						continue;
					}
				case "%JOB_NAME%":
					{
						strResult = strResult.Replace(key, JobName);
						continue;
					}
				case "%PROFILE%":
					{
						strResult = strResult.Replace(key, Profile);
						continue;
					}
			}
		}

		if (checkFileName)
		{
			// Invalid file name characters include the path separators, so "a/b" becomes "a_b".
			strResult = Path.GetInvalidFileNameChars().Aggregate(strResult, (current, invalidChar) => current.Replace(invalidChar.ToString(), "_"));
		}

		return checkPath ? Path.GetInvalidPathChars().Aggregate(strResult, (current, invalidChar) => current.Replace(invalidChar.ToString(), "_")) : strResult;
	}

	private string _error;
	internal string Error
	{
		get
		{
			return _error;
		}
		set
		{
			_error = value;
		}
	}

	internal bool Working { get; set; }

	internal enum JobStatus
	{
		collected = 0,
		stopped = 1,
		archived = 2,
		uploaded = 3,
		finished = 4
	}

	internal JobStatus Status { get; set; }

	private string Guid { get; set; }

	internal string Profile { get; set; }
	internal bool IsUserSettings { get; set; }
	internal int Copies { get; set; }
	internal bool ShowPreview { get; set; }
	internal string PaperTray { get; set; }

	internal bool ShouldStop { get; set; }

	/// <summary>
	/// CreateJobs passes one attempt and a one-second wait. The status starts at collected, and the
	/// file's last write time is read here.
	/// </summary>
	internal Job(int source, string jobName, string inputFolder, bool deleteInFile
		, string filePath, int maxAttempts, int waitingTime, string profile, int processingTimeout
		, bool isUserSettings = false, int copies = 1, string paperTray = "", bool showPreview = false)
	{
		InputFolder = inputFolder;
		DeleteInFile = deleteInFile;
		FilePath = filePath;
		CurrentFileName = Path.GetFileName(filePath);
		DateAndTime = File.GetLastWriteTime(filePath);

		Profile = profile;
		IsUserSettings = isUserSettings;
		Copies = copies;
		PaperTray = paperTray;
		ShowPreview = showPreview;

		MaxAttempts = maxAttempts;
		WaitingTime = waitingTime;
		JobName = jobName;
		SourceJob = source;
		ProcessingTimeout = processingTimeout;

		Status = JobStatus.collected;
		Guid = System.Guid.NewGuid().ToString().Trim('{', '}');
		Working = false;

		_error = "";
	}


	/// <summary>
	/// Opens the file for writing and closes it at once; any failure, such as another process
	/// holding the file or no write access, counts as locked.
	/// </summary>
	private static bool IsLocked(string filePath)
	{
		bool bLocked;
		try
		{
			File.OpenWrite(filePath).Dispose();

			bLocked = false;
		}
		catch
		{
			bLocked = true;
		}

		return bLocked;
	}

	/// <summary>
	/// The state checks are consecutive ifs, not else-ifs, so one call can move a job from
	/// collected through upload and into polling. A return or an unchanged state leaves the job for
	/// the dispatcher to count as an attempt.
	/// </summary>
	internal void ProcessOneStep()
	{
		string strFilePath = FilePath;

		#region collected

		if (Status == JobStatus.collected)
		{
			if (File.Exists(strFilePath))
			{
				// A locked file keeps the job in collected with Error set, so it is retried after
				// WaitingTime.
				if (IsLocked(strFilePath))
				{
					Error = Properties.Resources.FileIsBlocked;
				}
				else
				{
					Status = JobStatus.archived;
					CountAttempts = 0;
				}
			}
			else
			{
				// A missing file stops the job for good.
				Error = Properties.Resources.FileNotExist;
				Status = JobStatus.stopped;
			}
		}
		#endregion

		#region archived
		if (Status == JobStatus.archived)
		{
			if (client != null)
			{
				try
				{
					var fileName = Path.GetFileName(strFilePath);
					// "Report.PDF" gives "pdf"; UploadJob uppercases it again before sending.
					var fileExt = Path.GetExtension(strFilePath).ToLower().TrimStart('.');
					var jobData = new UploadJobData
					{
						Ext = fileExt,
						SettingsName = Profile,
						MaxPages = -1,
						Label = fileName,
						FilePath = strFilePath,
						Priority = 5,
						GfiName = ""
					};
					// UploadJob swallows its own failures, so success is judged only by the status
					// read a second later. GetStatus returns 0 when the query throws, and 1 to 5
					// count as uploaded. Any other value leaves the job archived for a later
					// upload attempt.
					UploadJob(jobData);
					System.Threading.Thread.Sleep(1000);
					Int32 nStatus = GetStatus();

					if (nStatus == 0)
					{
						Error = Properties.Resources.strConnectionFailed;
						Status = JobStatus.stopped;
					}

					if (nStatus > 0 && nStatus < 6)
					{
						_error = string.Empty;
						AddRecordToLog(2, "EVENT", Properties.Resources.eventUploaded, FilePath, JobName, Profile, "Ok", "", "");
						Status = JobStatus.uploaded;
					}
				}
				catch (Exception ex)
				{
					Error = ex.Message;
					// The job stays archived, so this counts as a failed attempt.
					return;
				}
			}
			else
			{
				// With no client the job stays archived and is retried.
				Error = Properties.Resources.strConnectionFailed;
				return;
			}
		}
		#endregion

		#region uploaded
		if (Status == JobStatus.uploaded)
		{
			string strErr = "";
			Int32 nStatus = GetStatus();
			int nWorkingTimeSec = 0;
			// Polls once a second until the status reaches 4 or more, ShouldStop is set, or the
			// count exceeds ProcessingTimeout. With a timeout of 30, the 31st sleep triggers the
			// timeout, which forces status 6. A failed query returns 0, which is below 4, so
			// polling continues.
			while (true)
			{
				if (ShouldStop)
				{
					break;
				}
				if (nWorkingTimeSec > ProcessingTimeout)
				{
					//if time exceeded
					nStatus = 6;
					strErr = Properties.Resources.TimeLimitExceeded;
					break;
				}
				if (nStatus < 4)
				{
					System.Threading.Thread.Sleep(1000);
					++nWorkingTimeSec;
					nStatus = GetStatus();
				}
				else
				{
					break;
				}
			}


			// Statuses 4 and 5 count as printed.
			if (nStatus == 4 || nStatus == 5)
			{
				AddRecordToLog(2, "EVENT", Properties.Resources.eventPrinted, FilePath, JobName, Profile, "Ok", "", "");
				Status = JobStatus.finished;
				_error = string.Empty;
			}
			else
			{
				// Status 6 or higher stops the job with the timeout text or a printing error. A
				// ShouldStop break with a status of 1 to 3 leaves the job uploaded.
				if (nStatus >= 6)
				{
					Error = !string.IsNullOrEmpty(strErr) ? strErr : Properties.Resources.ErrorPrinting;
					Status = JobStatus.stopped;
				}
				else
				{
					if (nStatus == 0)
					{
						Error = Properties.Resources.strConnectionFailed;
						Status = JobStatus.stopped;
						System.Threading.Thread.Sleep(500);
					}
				}

			}
		}
		#endregion

		#region stopped
		// A stopped job keeps its input file, also with DeleteInFile, and stays stopped, so the
		// dispatcher logs it with its error.
		#endregion

		#region finished
		if (Status == JobStatus.finished)
		{
			try
			{
				// Mailing is global and optional. An empty argument string skips the launch, but
				// the mailed event is still recorded.
				if (JobsDispatcher.SendByEmail)
				{
					string strMailPath = Program.GetEMailPath();
					List<string> arrFiles = new List<string>
					{
						FilePath
					};
					string strArg = DropZoneCS.GetEMailArguments(false, IntPtr.Zero, arrFiles, "");
					if (strArg.Trim().Length > 0)
					{
						System.Diagnostics.Process p = new System.Diagnostics.Process
						{
							StartInfo =
							{
								FileName = strMailPath,
								Arguments = strArg
							}
						};
						p.Start();
						p.WaitForExit();
                        p.Dispose();
					}


					AddRecordToLog(2, "EVENT", Properties.Resources.eventMailed, FilePath, JobName, Profile, "Ok", "", "");
				}
				// A failed delete records an ERROR with the blocked-file text; the job stays
				// finished.
				if (DeleteInFile)
				{
					try
					{
						File.Delete(FilePath);
						AddRecordToLog(2, "EVENT", Properties.Resources.eventDeleted, FilePath, JobName, Profile, "Ok", "", "");
					}
					catch
					{
						AddRecordToLog(1, "ERROR", "", FilePath, JobName, Profile, Properties.Resources.FileIsBlocked, "", "");
					}
				}
				CountAttempts = 0;
			}
			catch (Exception ex)
			{
				// An exception sets Error but leaves the status finished, so the dispatcher logs
				// the job without its error.
				Error = ex.Message;
			}
		}
		#endregion
	}

	/// <summary>
	/// Locks the shared client so worker threads never overlap calls on it; any exception gives 0,
	/// which callers treat as a lost connection.
	/// </summary>
	private Int32 GetStatus()
	{
		lock (client)
		{
			try
			{
				return client.GetStatus(JobGuId);
			}
			catch
			{
			}
		}
		return 0;
	}

	/// <summary>
	/// Counts uploads in progress across all jobs; it is changed only through Interlocked.
	/// </summary>
	private static int _uploadCounter = 0;


	private void UploadJob(UploadJobData uploadJobData)
	{
		IncrementUploadCounter();
		try
		{
			if (uploadJobData != null)
			{
				var filePath = uploadJobData.FilePath;
				// Reads the whole file into memory and sends it in one call.
				JobResult result = client.UploadJobEx8(uploadJobData.Ext.ToUpper(), uploadJobData.SettingsName
					, uploadJobData.GfiName, uploadJobData.MaxPages, uploadJobData.AdditionalOutput, "", uploadJobData.Label
					, uploadJobData.Priority, File.ReadAllBytes(filePath));

				// A guid is kept only with at least one page; otherwise JobGuId keeps its earlier
				// value.
				if (!string.IsNullOrEmpty(result.JobGuid) && result.PageCount > 0)
				{
					JobGuId = result.JobGuid;
				}
			}
		}
		catch
		{
		}
		finally
		{
			DecrementUploadCounter();
		}
	}

	private static void IncrementUploadCounter()
	{
		System.Threading.Interlocked.Increment(ref _uploadCounter);
	}

	private static void DecrementUploadCounter()
	{
		System.Threading.Interlocked.Decrement(ref _uploadCounter);
	}



	/// <summary>
	/// Only forces a garbage collection; nothing owned by the job is released here.
	/// </summary>
	public void Dispose()
	{
		System.GC.Collect();
	}
}

/// <summary>
/// Owns the job table, guarded by lock(jobs), and the formatted log lines in errors, guarded by
/// lock(errors).
/// </summary>
internal class JobsDispatcher
{
	internal Dictionary<string, Job> jobs = new Dictionary<string, Job>();
	internal List<string> errors = new List<string>();
	internal WSTService2Client Client = null;
	internal static bool SendByEmail
	{
		get; set;
	}

	internal bool IsUsingLog {get;set;}
	internal string LogPath {get; set;}
	/// <summary>
	/// 0 logs every record; any other value logs only records whose TypeMessage equals it.
	/// </summary>
	internal Int32 LogType {get; set;}

	private int _numThreads = 0;
	/// <summary>
	/// Zero or negative values read as one worker thread.
	/// </summary>
	internal int NumThreads
	{
	    get
	    {
	        if(_numThreads > 0)
	        {
	            return _numThreads;
	        }
	        return 1;
	    }
	    set
	    {
	        _numThreads = value;
	    }
	}

	internal int ProcessingTimeout { get; set; }

	internal System.Windows.Forms.NotifyIcon NotifyIcon { get; set; }
	internal System.Windows.Forms.Form MainForm { get; set; }

	internal void ClearJobs(int source)
	{
		lock (jobs)
		{
			// ToArray takes a snapshot, because removing entries while enumerating the dictionary
			// would throw.
			var jobsToClear = jobs.Where(f => (f.Value.SourceJob == source)).ToArray();
			foreach (var job in jobsToClear)
			{
				jobs.Remove(job.Key);
			}
		}
	}


	/// <summary>
	/// Returns the first idle job that has attempts left and has either never failed or reached its
	/// retry time. With MaxAttempts 3, a job with CountAttempts 2 and a past allowedStartTime is
	/// returned, but one with CountAttempts 3 never is. The pick is marked Working so other workers
	/// skip it, gets an Id the first time it is picked, and receives the shared client.
	/// </summary>
	internal Job GetNextJob()
	{
		lock (jobs)
		{
			foreach (Job job in jobs.Values)
			{
				if(job.Working == false)
				{
					if
					(
						((job.CountAttempts > 0 && job.allowedStartTime <= DateTime.Now) || job.CountAttempts == 0)
						&& job.CountAttempts < job.MaxAttempts
					)
					{
						if(job.Id == 0)
						{
							job.Id = ProcessId.Id;
						}
						job.Working = true;
						job.client = Client;
						return job;
					}
				}
			}
		}
		return null;
	}

	internal void RemoveJob(Job job)
	{
		lock (jobs)
		{
			jobs.Remove(job.FilePath);
		}
	}

	private System.Threading.Thread _collectFilesThread;
	private bool ShouldStop;

	/// <summary>
	/// Reads settings from the current user's registry key, creating the key if missing.
	/// "SendByEmail" matches "true" in any letter case, and LastJobID seeds the job numbers. The
	/// collector thread gets the caller's cultures, so resource strings match.
	/// </summary>
	internal void Start()
	{
		using (var rKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
		{
			if (rKey != null)
			{
				var sendByEmailValue = rKey.GetValue("SendByEmail", "false").ToString();

				SendByEmail = (sendByEmailValue.ToLower() == "true");
				ProcessId.Id = Convert.ToInt32(rKey.GetValue("LastJobID", 1));
			}
		}

		_collectFilesThread = new System.Threading.Thread(CollectFiles)
		{
			CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture,
			CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture
		};
		_collectFilesThread.Start();
	}

	/// <summary>
	/// Flags the dispatcher and every job, waits until the collector thread ends (it waits for all
	/// workers), then empties the table and clears the flag so Start can run again.
	/// </summary>
	internal void Stop()
	{
		ShouldStop = true;
		lock (jobs)
		{
			foreach (Job job in jobs.Values)
			{
				job.ShouldStop = true;
			}
		}
		if (_collectFilesThread != null)
		{
			while (_collectFilesThread.IsAlive)
			{
				System.Threading.Thread.Sleep(300);
			}
		}
		lock (jobs)
		{
			jobs.Clear();
		}
		ShouldStop = false;
	}

	/// <summary>
	/// Starts the workers, checks every 500 ms until all have exited, then stores the next job
	/// number.
	/// </summary>
	private void CollectFiles()
	{
		System.Threading.Thread[] threads = new System.Threading.Thread[NumThreads];

		for (int i = 0; i < NumThreads; i++)
		{
			threads[i] = new System.Threading.Thread(ProcessJobs)
			{
				CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture,
				CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture
			};
			threads[i].Start();
		}

		while (true)
		{
			bool allThreadsEnded = true;
			for (int i = 0; i < threads.Length; i++)
			{
				if (threads[i].IsAlive)
				{
					allThreadsEnded = false;
					break;
				}
			}
			if (allThreadsEnded)
			{
				break;
			}
			System.Threading.Thread.Sleep(500);
		}

		using (var rKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Properties.Resources.RegistryKey + Properties.Resources.AppName))
		{
			rKey.SetValue("LastJobID", ProcessId.Id);
		}
	}

	/// <summary>
	/// Builds a single job. It is added only if the file exists, and a path already in the table
	/// makes Add throw, which is caught so the existing job stays.
	/// </summary>
	internal void CreateJobs(int source, string file, string profile, bool isUserSettings = false
		, int copies = 1, string paperTray = "", bool showPreview = false, bool deleteInFile = true)
	{
		string folder = "";
		try
		{
			// Invalid paths throw here and leave the folder empty.
			folder = Path.GetDirectoryName(file);
		}
		catch
		{
		}

		List<Job> newJobs = new List<Job>();

		var newJob = new Job(source, "", folder, deleteInFile, file, 1, 1, profile, ProcessingTimeout
			, isUserSettings, copies, paperTray, showPreview);

		try
		{
			newJobs.Add(newJob);
		}
		catch
		{
		}
		newJob.Dispose();

		lock (jobs)
		{
			foreach (var job in newJobs)
			{
				try
				{
					if (File.Exists(job.FilePath))
					{
						jobs.Add(job.FilePath, job);
					}
				}
				catch
				{
				}
			}
		}
	}

	/// <summary>
	/// Worker loop. Idle workers sleep a second, and on stop the pending lines in alreadyAddedError
	/// are written to errors and the log before the thread exits.
	/// </summary>
	private void ProcessJobs()
	{
		List<string> alreadyAddedError = new List<string>();
		while (true)
		{
			Job job = GetNextJob();
			if(ShouldStop)
			{
				foreach (string error in alreadyAddedError)
				{
					lock (errors)
					{
						errors.Add(error);
						Log eventLog = new Log();
						eventLog.AddRecord(LogPath, error);
					}
				}
				break;
			}
			if(job == null)
			{
				System.GC.Collect();
				System.Threading.Thread.Sleep(1000);
			}
			else
			{
				job.ProcessOneStep();

				// A stopped job is logged with its error and a finished one without it; both leave
				// the table.
				if(job.Status == Job.JobStatus.stopped || job.Status == Job.JobStatus.finished)
				{
					AddError(job, job.Status == Job.JobStatus.stopped);
					alreadyAddedError.Clear();
					RemoveJob(job);
					System.GC.Collect();
				}
				else
				{
					// Each step that leaves the job unfinished uses up an attempt. A job with no
					// attempts left is logged with its error and stays in the dictionary, but
					// GetNextJob no longer returns it.
					if (++job.CountAttempts >= job.MaxAttempts)
					{
						if (!string.IsNullOrWhiteSpace(job.Error))
						{
							AddError(job, true);
							alreadyAddedError.Clear();
						}
					}
					else
					{
						if (job.CountAttempts < job.MaxAttempts)
						{
							lock (jobs)
							{
								// With WaitingTime 10, the job becomes eligible again 10 seconds
								// from now.
								jobs[job.FilePath].allowedStartTime = DateTime.Now.AddSeconds(job.WaitingTime);
								jobs[job.FilePath].CountAttempts = job.CountAttempts;
							}
							alreadyAddedError.Clear();
							// Stores the filtered event lines of the job just retried as pending
							// lines. They are replaced on the next retry and dropped whenever a
							// job is logged, and they are written only if the worker stops first.
							foreach (var errEvent in job.events)
							{
								lock (alreadyAddedError)
								{
									if (IsUsingLog && (LogType == 0 || LogType == errEvent.TypeMessage))
										alreadyAddedError.Add(errEvent.FullDescription);
								}
							}
						}
					}
				}
				// Cleared last, after all updates, so another worker can pick the job up.
				job.Working = false;
			}
		}
	}

	/// <summary>
	/// Does nothing unless logging is on. It can add an ERROR record holding job.Error, then writes
	/// each event that passes the LogType filter to errors and the log file.
	/// </summary>
	private void AddError(Job job, bool addJobError)
	{
		if (IsUsingLog)
		{
			if (addJobError)
			{
				var newError = new ErrorRecord
				{
					TypeMessage = 1,
					DateTime = System.DateTime.Now.ToString(CultureInfo.CurrentCulture),
					ErrorKeyword = "ERROR",
					Id = job.Id,
					InFilePath = job.FilePath,
					JobName = job.JobName,
					Profile = job.Profile,
					ErrorMessage = job.Error,
					Action = "",
					EndFolderPath = ""
				};
				lock (job.events)
				{
					job.events.Add(newError);
				}
			}
			foreach (ErrorRecord errEvent in job.events)
			{
				if (LogType == 0 || LogType == errEvent.TypeMessage)
				{
					lock (errors)
					{
						errors.Add(errEvent.FullDescription);
						Log eventLog = new Log();
						eventLog.AddRecord(LogPath, errEvent.FullDescription);
					}
				}
			}
		}
	}
}
}
