using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace pelravel.DraneNo.Tests
{
    public class evriLiaTests : IDisposable
    {
        const string sAppId = "00F47104-12BA-4E58-A7E6-F456C1BA338E";
        const string sServerKey = @"SOFTWARE\PELRAVEL\PELRAVEL Toast Server";
        readonly string sConfigurationPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string sImagePath;
        readonly List<evriLia> lToasters = new List<evriLia>();

        public evriLiaTests()
        {
            // What the toast server's install does
            Registry.LocalMachine.CreateSubKey(sServerKey).Close();
            Directory.CreateDirectory(sConfigurationPath);
            sImagePath = Path.Combine(sConfigurationPath, "toast.png");
            File.WriteAllText(sImagePath, "");
        }

        public void Dispose()
        {
            foreach (evriLia toaster in lToasters)
                toaster.Release();
            Directory.Delete(sConfigurationPath, true);
        }

        evriLia Create(string _sAppId, string _sImagePath, string _sConfigurationPath)
        {
            evriLia toaster = new evriLia(_sAppId, _sImagePath, _sConfigurationPath);
            lToasters.Add(toaster);
            return toaster;
        }

        [Fact]
        public void Constructor_ReportsTheFirstFailedCheck()
        {
            Assert.Equal(evriLia.evriLiaErrorCode.Sucessfully, Create(sAppId, sImagePath, sConfigurationPath).ErrorCode);
            Assert.Equal(evriLia.evriLiaErrorCode.ApplicationId_Failed, Create("00000000-0000-0000-0000-000000000000", sImagePath, sConfigurationPath).ErrorCode);
            Assert.Equal(evriLia.evriLiaErrorCode.ConfigurationPath_Failed, Create(sAppId, sImagePath, sConfigurationPath + "missing").ErrorCode);
            Assert.Equal(evriLia.evriLiaErrorCode.ImagePath_Failed, Create(sAppId, sImagePath + "missing", sConfigurationPath).ErrorCode);

            Registry.LocalMachine.DeleteSubKeyTree(sServerKey);
            Assert.Equal(evriLia.evriLiaErrorCode.InternalReference_Failed, Create(sAppId, sImagePath, sConfigurationPath).ErrorCode);
        }
    }
}
