using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.IO;
using System.Windows;
using System.Threading;
using Microsoft.Win32;

namespace pelravel.DraneNo
{
    public class evriLia
    {
        protected enum OS
        {
            Unknown = 0,
            Win_10 = 1,
        }

        public enum evriLiaErrorCode
        {
            Sucessfully = 0,
            ContentText_Failed,
            ImagePath_Failed,
            NotSupported,       // The operating system is not Windows 10
            ApplicationId_Failed,
            DuplicateShowHide_Failed,
            InternalReference_Failed,
            ConfigurationPath_Failed,
        }

        public class ResultEventArgs : EventArgs
        {
            public string result { get; set; }
        }
        public event EventHandler<ResultEventArgs> ActivatedEvent;

        public evriLiaErrorCode ErrorCode = evriLiaErrorCode.Sucessfully;
        protected OS OSversion;
        protected string sAppId = "";
        protected string sImagePath = "";
        protected string sConfigurationPath = "";

        protected FileSystemWatcher ToastSendFileWatcher;   // The _ToastR file in configuration folder
        SortedDictionary<string, List<string>> dDataSet = new SortedDictionary<string, List<string>> { };
        private System.Timers.Timer ProcessTimer;     // for _ToastS file in configuration folder
        private readonly List<string> lAppIds = new List<string>()
        {
            "00F47104-12BA-4E58-A7E6-F456C1BA338E",
            "4F46CF54-47D2-41F4-B230-B0954C544420",
            "80B995A4-3A86-4690-98A6-563F1A788835",
        };
        private Random r = new Random();

        public evriLia(string _sAppId, string _sImagePath, string _sConfigurationPath)
        {
            // The operating system is Windows 10?
            GetOperatingSystem();
            if (OSversion == OS.Unknown)
            {
                ErrorCode = evriLiaErrorCode.NotSupported;
                return; // ERROR. The operating system is not supported.
            }

            // Internal 
            RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey rkPELRAVELSoftware = rk.OpenSubKey(@"SOFTWARE\PELRAVEL\PELRAVEL Toast Server", false);
            rk.Close();
            if( rkPELRAVELSoftware == null )
            {
                ErrorCode = evriLiaErrorCode.InternalReference_Failed;
                return; // ERRER. Not install PELRAVEL's products.
            }
            rkPELRAVELSoftware.Close();

            // AppId check
            if (_sAppId == null || _sAppId == "" || lAppIds.IndexOf(_sAppId) < 0)
            {
                ErrorCode = evriLiaErrorCode.ApplicationId_Failed;
                return;
            }
            else
                sAppId = _sAppId;

            // Configuration path check
            if (_sConfigurationPath == null || _sConfigurationPath == "" || System.IO.Directory.Exists(_sConfigurationPath) == false)
            {
                ErrorCode = evriLiaErrorCode.ConfigurationPath_Failed;
                return;
            }
            else
                sConfigurationPath = _sConfigurationPath;

            // _ToastR file in configuration folder watcher
            ToastSendFileWatcher = new FileSystemWatcher();
            ToastSendFileWatcher.Path = _sConfigurationPath;
            ToastSendFileWatcher.Filter = "_ToastR.ini";
            ToastSendFileWatcher.NotifyFilter =  NotifyFilters.LastWrite;
            ToastSendFileWatcher.Changed += new FileSystemEventHandler(FileWatcher_Changed);
            ToastSendFileWatcher.IncludeSubdirectories = false;
            ToastSendFileWatcher.EnableRaisingEvents = true;

            // Timer for _ToastS file in configuration folder
            ProcessTimer = new System.Timers.Timer();
            ProcessTimer.Interval = 300;
            ProcessTimer.Elapsed += new System.Timers.ElapsedEventHandler(ProcessTimer_Elapsed);

            // Image path
            if (_sImagePath == null || _sImagePath == "" || System.IO.File.Exists(_sImagePath) == false)
            {
                // This is the last check, after the watcher and timer exist, so an object with
                // only a bad default image can still show messages through the two-argument Show.
                ErrorCode = evriLiaErrorCode.ImagePath_Failed;
                return;
            }
            else
                sImagePath = _sImagePath;
        }

        private void ProcessTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Show adds to the queue on the caller's thread while this runs on a pool thread.
            lock (dDataSet)
            if (dDataSet.Count > 0)
            {
                // Write _ToastS file until finished
                System.IO.File.WriteAllText(sConfigurationPath + @"\_ToastS.ini", "AppId=" + sAppId + Environment.NewLine + "ImagePath=" + dDataSet.ElementAt(0).Value[0] + Environment.NewLine + "Content=" + dDataSet.ElementAt(0).Value[1].Replace(Environment.NewLine, @"///r///n"));
                // The entry is removed only after its file is written, so Show's wait loop sees
                // the count reach zero once the last message has reached _ToastS.ini. Each tick
                // writes one queued message, overwriting the previous file, so at 300 ms per tick
                // the other side has that long to read it.
                dDataSet.Remove(dDataSet.ElementAt(0).Key);
            }
            else
                ProcessTimer.Enabled = false;
        }

        private void FileWatcher_Changed(object sender, System.IO.FileSystemEventArgs e)
        {
            if (System.IO.File.Exists(e.FullPath))
            {
                // The watcher filter already limits events to _ToastR.ini; this repeats the check
                // without regard to case.
                if (e.Name.IndexOf("_ToastR.ini", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    string sResult = null;
                    // The other side may still hold the reply file open when Changed fires: waits
                    // up to 100 × 10 ms = 1 second for it. The reply file is deleted after reading,
                    // so the next reply is a new write and raises a fresh Changed event.
                    for (int n = 0; n < 100 && sResult == null; n++)
                    {
                        try
                        {
                            sResult = System.IO.File.ReadAllText(e.FullPath);
                            System.IO.File.Delete(e.FullPath);
                        }
                        catch (IOException)
                        {
                            Thread.Sleep(10);
                        }
                    }
                    if (sResult == null)
                        return;
                    if (ActivatedEvent != null)
                    {
                        ResultEventArgs r = new ResultEventArgs();
                        r.result = sResult;
                        // Raised on the watcher's thread pool thread, not the caller's thread. UI
                        // handlers must marshal back themselves.
                        ActivatedEvent(this, r);
                    }
                }
            }
        }

        /// <summary>
        /// Display a long toast.
        /// </summary>
        /// <param name="_sImagePath">A image file path.</param>
        /// <param name="_sContentText">Display a long toast until closed.</param>
        public virtual bool Show(string _sImagePath, string _sContentText)
        {
            int n = 0;

            // Codes below NotSupported are Sucessfully, ContentText_Failed and ImagePath_Failed.
            // An earlier bad input therefore does not block later calls, but a failed OS,
            // registry, AppId or configuration-path check does.
            if (ErrorCode < evriLiaErrorCode.NotSupported)
            {
                if (CheckInput(_sImagePath, _sContentText) == true)
                {
                    // The key is the time to the millisecond, which keeps the sorted queue in the
                    // order of the calls, plus a random number, which keeps two messages queued in
                    // the same millisecond from colliding. A repeated key would make Add throw.
                    lock (dDataSet)
                    {
                        dDataSet.Add(DateTime.Now.ToString("HH:mm:ss.fff") + r.Next(), new List<string>() { _sImagePath, _sContentText });
                        ProcessTimer.Enabled = true;
                    }

                    // Waits up to 100 × 10 ms = 1 second for the queue to empty. With a 300 ms
                    // tick, about three queued messages fit in that time. The method returns true
                    // once the queue emptied, and false if it did not within that time.
                    for (n = 0; n < 100; n++)
                    {
                        if (dDataSet.Count == 0)
                            return true;
                        Thread.Sleep(10);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only display a long toast.
        /// </summary>
        /// <param name="_sContentText">Display a long toast until closed.</param>
        public virtual bool Show(string _sContentText)
        {
            int n = 0;

            // Uses the image given to the constructor. If that check failed, sImagePath stays
            // empty and CheckInput sets ImagePath_Failed.
            if (ErrorCode < evriLiaErrorCode.NotSupported)
                if (CheckInput(sImagePath, _sContentText) == true)
                {
                    lock (dDataSet)
                    {
                        dDataSet.Add(DateTime.Now.ToString("HH:mm:ss.fff") + r.Next(), new List<string>() { sImagePath, _sContentText });
                        ProcessTimer.Enabled = true;
                    }

                    for (n = 0; n < 100; n++)
                    {
                        if (dDataSet.Count == 0)
                            return true;
                        Thread.Sleep(10);
                    }
                }

            return false;
        }

        /// <summary>
        /// Sets ErrorCode only on failure and never resets it to Sucessfully.
        /// </summary>
        private bool CheckInput(string _sImagePath,  string _sContentText)
        {
            if (_sImagePath != null && _sImagePath != "" && System.IO.File.Exists(_sImagePath) )
            {
                if (_sContentText != null && _sContentText != "")
                    return true;
                else
                    ErrorCode = evriLiaErrorCode.ContentText_Failed;
            }
            else
                ErrorCode = evriLiaErrorCode.ImagePath_Failed;

            return false;
        }

        // To release parameter.
        public void Release()
        {
            // Both fields stay null when the constructor returned early, hence the null checks.
            if (ToastSendFileWatcher != null)
            {
                ToastSendFileWatcher.EnableRaisingEvents = false;
                ToastSendFileWatcher.Dispose();
            }
            if( ProcessTimer != null)
            {
                ProcessTimer.Enabled = false;
                ProcessTimer.Dispose();
            }
        }

        private void GetOperatingSystem()
        {
            // Windows 11 also reports version 10.0, so it passes this check too. Without an
            // application manifest, .NET Framework may report an older version and leave OSversion
            // as Unknown.
            if (Environment.OSVersion.Version.Major == 10 && Environment.OSVersion.Version.Minor == 0)
                OSversion = OS.Win_10;
        }

    }
}
