// Stand-in for the toast server, which this machine lacks. It creates the server's registry key,
// as its install would, prints each toast that evriLia writes to _ToastS.ini, and answers it in
// _ToastR.ini as a click on that toast would. Run it under stubs/win10 until it is stopped:
// ToastServer.exe CONFIG_FOLDER
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace pelravel.DraneNo
{
    class ToastServer
    {
        static void Main(string[] args)
        {
            string sConfigurationPath = args[0];
            RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            rk.CreateSubKey(@"SOFTWARE\PELRAVEL\PELRAVEL Toast Server").Close();

            // _ToastS file in configuration folder watcher, as evriLia watches _ToastR
            FileSystemWatcher ToastReceiveFileWatcher = new FileSystemWatcher(sConfigurationPath, "_ToastS.ini");
            ToastReceiveFileWatcher.NotifyFilter = NotifyFilters.LastWrite;
            ToastReceiveFileWatcher.Changed += new FileSystemEventHandler(FileWatcher_Changed);
            ToastReceiveFileWatcher.EnableRaisingEvents = true;
            Console.WriteLine("Watching " + sConfigurationPath);
            Thread.Sleep(Timeout.Infinite);
        }

        private static void FileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // One toast at a time: a write can raise more than one Changed event.
            lock (typeof(ToastServer))
            {
                if (File.Exists(e.FullPath) == false)
                    return;
                // Lines AppId=, ImagePath= and Content=, as evriLia writes them
                string[] lLines = File.ReadAllLines(e.FullPath);
                File.Delete(e.FullPath);
                string sContent = lLines[2].Substring(lLines[2].IndexOf('=') + 1);
                Console.WriteLine("Toast " + lLines[0] + ", " + lLines[1]);
                Console.WriteLine(sContent.Replace(@"///r///n", Environment.NewLine));

                File.WriteAllText(Path.Combine(Path.GetDirectoryName(e.FullPath), "_ToastR.ini"), lLines[0] + Environment.NewLine + "Activated=" + sContent);
            }
        }
    }
}
