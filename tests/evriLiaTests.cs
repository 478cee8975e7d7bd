/*
 * Tests evriLia against a scratch configuration folder and the registry key that the toast
 * server's install creates. Every toaster made through Create is released by Dispose before the
 * folder is deleted. The tests check the constructor's error codes, the _ToastS.ini text that Show
 * writes, and that a _ToastR.ini reply raises ActivatedEvent until Release.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace pelravel.DraneNo.Tests
{
    public class evriLiaTests : IDisposable
    {
        const string sAppId = "00F47104-12BA-4E58-A7E6-F456C1BA338E";
        const string sServerKey = @"SOFTWARE\PELRAVEL\PELRAVEL Toast Server";
        /// <summary>
        /// xUnit builds a new instance for each test, so the random name gives every test its own
        /// empty folder.
        /// </summary>
        readonly string sConfigurationPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string sImagePath;
        readonly string sToastSPath;
        readonly List<evriLia> lToasters = new List<evriLia>();

        public evriLiaTests()
        {
            // What the toast server's install does
            Registry.LocalMachine.CreateSubKey(sServerKey).Close();
            Directory.CreateDirectory(sConfigurationPath);
            sImagePath = Path.Combine(sConfigurationPath, "toast.png");
            // The file is empty, yet the tests expect it to pass the image check.
            File.WriteAllText(sImagePath, "");
            sToastSPath = Path.Combine(sConfigurationPath, "_ToastS.ini");
        }

        public void Dispose()
        {
            // Toasters are released before their folder is deleted beneath them.
            foreach (evriLia toaster in lToasters)
                toaster.Release();
            Directory.Delete(sConfigurationPath, true);
        }

        /// <summary>
        /// Registering the toaster here is what lets Dispose release it even when an assertion
        /// fails.
        /// </summary>
        evriLia Create(string _sAppId, string _sImagePath, string _sConfigurationPath)
        {
            evriLia toaster = new evriLia(_sAppId, _sImagePath, _sConfigurationPath);
            lToasters.Add(toaster);
            return toaster;
        }

        [Fact]
        public void Constructor_ReportsTheFirstFailedCheck()
        {
            // Each later call spoils exactly one argument and expects that argument's own error
            // code.
            Assert.Equal(evriLia.evriLiaErrorCode.Sucessfully, Create(sAppId, sImagePath, sConfigurationPath).ErrorCode);
            Assert.Equal(evriLia.evriLiaErrorCode.ApplicationId_Failed, Create("00000000-0000-0000-0000-000000000000", sImagePath, sConfigurationPath).ErrorCode);
            Assert.Equal(evriLia.evriLiaErrorCode.ConfigurationPath_Failed, Create(sAppId, sImagePath, sConfigurationPath + "missing").ErrorCode);
            Assert.Equal(evriLia.evriLiaErrorCode.ImagePath_Failed, Create(sAppId, sImagePath + "missing", sConfigurationPath).ErrorCode);

            // The arguments stay valid here, so only the missing server key can cause
            // InternalReference_Failed; the next test's constructor creates the key again.
            Registry.LocalMachine.DeleteSubKeyTree(sServerKey);
            Assert.Equal(evriLia.evriLiaErrorCode.InternalReference_Failed, Create(sAppId, sImagePath, sConfigurationPath).ErrorCode);
        }

        [Fact]
        public void Show_WritesTheToastWithItsOwnImage()
        {
            string sOtherImagePath = Path.Combine(sConfigurationPath, "other.png");
            File.WriteAllText(sOtherImagePath, "");

            Assert.True(Create(sAppId, sImagePath, sConfigurationPath).Show(sOtherImagePath, "Hello" + Environment.NewLine + "world"));
            // The content must stay on one line, so Environment.NewLine is written as ///r///n:
            // "Hello\r\nworld" on Windows becomes "Content=Hello///r///nworld".
            Assert.Equal("AppId=" + sAppId + Environment.NewLine + "ImagePath=" + sOtherImagePath + Environment.NewLine + "Content=Hello///r///nworld", File.ReadAllText(sToastSPath));
        }

        [Fact]
        public void Show_WithTheDefaultImage_RefusesAnEmptyText()
        {
            evriLia toaster = Create(sAppId, sImagePath, sConfigurationPath);

            Assert.True(toaster.Show("Hello"));
            Assert.Contains("ImagePath=" + sImagePath + Environment.NewLine + "Content=Hello", File.ReadAllText(sToastSPath));
            // An empty text fails and sets ContentText_Failed, but the next Show still succeeds.
            Assert.False(toaster.Show(""));
            Assert.Equal(evriLia.evriLiaErrorCode.ContentText_Failed, toaster.ErrorCode);
            Assert.True(toaster.Show("Again"));
        }

        [Fact]
        public void Show_FollowsTheConstructorsChecks()
        {
            evriLia toaster = Create(sAppId, sImagePath + "missing", sConfigurationPath);
            Assert.False(toaster.Show("Hello"));
            // An explicit image overrides a missing default image.
            Assert.True(toaster.Show(sImagePath, "Hello"));

            // Removing the earlier file means the check below sees only what the second toaster
            // wrote.
            File.Delete(sToastSPath);
            Assert.False(Create(sAppId, sImagePath, sConfigurationPath + "missing").Show(sImagePath, "Hello"));
            Assert.False(File.Exists(sToastSPath));
        }

        [Fact]
        public void Reply_RaisesActivatedEventUntilRelease()
        {
            evriLia toaster = new evriLia(sAppId, sImagePath, sConfigurationPath);
            string sReplyPath = Path.Combine(sConfigurationPath, "_ToastR.ini");
            string sResult = null;
            ManualResetEvent activated = new ManualResetEvent(false);
            toaster.ActivatedEvent += (sender, e) => { sResult = e.result; activated.Set(); };

            // The handler receives the reply file's whole text, and the file is deleted after it
            // is read.
            File.WriteAllText(sReplyPath, "Activated=Hello");
            Assert.True(activated.WaitOne(5000));
            Assert.Equal("Activated=Hello", sResult);
            Assert.False(File.Exists(sReplyPath));

            // The other side still holds the reply file open when Changed fires
            activated.Reset();
            // FileShare.None locks the file for half a second after the write, so the event is
            // expected only once the writer closes it.
            using (StreamWriter writer = new StreamWriter(new FileStream(sReplyPath, FileMode.Create, FileAccess.Write, FileShare.None)))
            {
                writer.Write("Activated=Held");
                writer.Flush();
                Thread.Sleep(500);
            }
            Assert.True(activated.WaitOne(5000));
            Assert.Equal("Activated=Held", sResult);

            activated.Reset();
            toaster.Release();
            File.WriteAllText(sReplyPath, "Activated=Again");
            // After Release, a new reply raises no event within a second.
            Assert.False(activated.WaitOne(1000));
        }
    }
}
