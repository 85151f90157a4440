// Stand-in for the outside folder-processing library that DropZoneCS imports (namespace
// ProcessingFramework). It is not served by any package registry, so this small library does the
// same work with only the members the program calls: it polls monitored folders, hands each new
// file once to a processing function on worker threads, and keeps a delay queue of files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace ProcessingFramework
{
    public enum FolderMonitorType
    {
        /// <summary>Each pass takes up to BlockSize files of the folder.</summary>
        Block
    }

    public class FolderMonitor
    {
        public FolderMonitorType MonitorType { get; set; }
        public int BlockSize { get; set; }
        public string RootFolder { get; set; }
        public bool Subfolders { get; set; }
        public string Filter { get; set; }
    }

    public class ParallelProcessing
    {
        public int MaxThreads { get; set; }
        public FolderMonitor[] MonitoredFolders { get; set; }
        public Action<string, string> ProcessingFunction { get; set; }

        private readonly Queue<Tuple<string, string>> _work = new Queue<Tuple<string, string>>();
        private readonly HashSet<string> _handed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Thread> _threads = new List<Thread>();
        private volatile bool _stop;

        public void Start()
        {
            _stop = false;
            var poller = new Thread(Poll) { IsBackground = true };
            _threads.Add(poller);
            for (int i = 0; i < Math.Max(1, MaxThreads); i++)
            {
                _threads.Add(new Thread(Work) { IsBackground = true });
            }
            foreach (var thread in _threads)
            {
                thread.Start();
            }
        }

        /// <summary>Asks every thread to end and waits at most timeoutMs for them.</summary>
        public void Stop(int timeoutMs)
        {
            _stop = true;
            lock (_work)
            {
                Monitor.PulseAll(_work);
            }
            var deadline = DateTime.Now.AddMilliseconds(timeoutMs);
            foreach (var thread in _threads)
            {
                var left = deadline - DateTime.Now;
                thread.Join(left > TimeSpan.Zero ? left : TimeSpan.Zero);
            }
            _threads.Clear();
        }

        private void Poll()
        {
            while (!_stop)
            {
                foreach (var monitor in MonitoredFolders ?? new FolderMonitor[0])
                {
                    if (string.IsNullOrWhiteSpace(monitor.RootFolder) || !Directory.Exists(monitor.RootFolder.Trim()))
                        continue;
                    string[] files;
                    try
                    {
                        files = Directory.GetFiles(monitor.RootFolder.Trim(), string.IsNullOrEmpty(monitor.Filter) ? "*.*" : monitor.Filter,
                            monitor.Subfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
                    }
                    catch
                    {
                        continue;
                    }
                    lock (_work)
                    {
                        // A file that is gone may come again under the same name later.
                        _handed.RemoveWhere(f => !File.Exists(f));
                        foreach (var file in files.Where(f => !_handed.Contains(f)).OrderBy(File.GetLastWriteTime).Take(monitor.BlockSize > 0 ? monitor.BlockSize : int.MaxValue))
                        {
                            _handed.Add(file);
                            _work.Enqueue(Tuple.Create(monitor.RootFolder, file));
                        }
                        Monitor.PulseAll(_work);
                    }
                }
                for (int i = 0; i < 5 && !_stop; i++)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                Tuple<string, string> item;
                lock (_work)
                {
                    while (_work.Count == 0 && !_stop)
                    {
                        Monitor.Wait(_work);
                    }
                    if (_stop)
                        return;
                    item = _work.Dequeue();
                }
                try
                {
                    ProcessingFunction?.Invoke(item.Item1, item.Item2);
                }
                catch
                {
                }
            }
        }
    }

    public class QueueItem
    {
        public string FilePath { get; set; }
        public DateTime Added { get; set; }
    }

    /// <summary>
    /// A queue of files, each ready once it has waited ProcessingDelay seconds.
    /// </summary>
    public class Folder
    {
        public int ProcessingDelay { get; set; }

        private readonly List<QueueItem> _queue = new List<QueueItem>();

        public void QueueClear()
        {
            lock (_queue)
            {
                _queue.Clear();
            }
        }

        public void QueueAddFile(string filePath)
        {
            lock (_queue)
            {
                _queue.Add(new QueueItem { FilePath = filePath, Added = DateTime.Now });
            }
        }

        /// <summary>True once the oldest queued file has waited ProcessingDelay seconds.</summary>
        public bool QueueHasFile()
        {
            lock (_queue)
            {
                return _queue.Count > 0 && _queue[0].Added.AddSeconds(ProcessingDelay) <= DateTime.Now;
            }
        }

        /// <summary>The oldest queued file; it stays in the queue only when keepInQueue is set.</summary>
        public QueueItem QueueGetFile(bool keepInQueue)
        {
            lock (_queue)
            {
                if (_queue.Count == 0)
                    return null;
                var item = _queue[0];
                if (!keepInQueue)
                    _queue.RemoveAt(0);
                return item;
            }
        }
    }
}
