using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Symeza.Proteam.Deployment.SetupFunctoids;
using Symeza.Proteam.Shared;
using Symeza.Sync.Proom;
using Symeza.Sync.Setup.Functoid;
using Xunit;

namespace Symeza.Sync.Tests
{
    public class SetupTests
    {
        [Fact]
        public void CheckUrlFailsForAPortNothingListensOn()
        {
            // Binding to port 0 makes the OS choose a free port; stopping the listener right away
            // leaves nothing listening there, so CheckUrl must report "Failed".
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Equal("Failed", new Url().CheckUrl("http://127.0.0.1:" + port + "/Proom12"));
        }

        [Fact]
        public void CreateDatabaseWritesParametersThatDecryptToTheValuesGiven()
        {
            const string url = "http://127.0.0.1:8780/Proom12";
            // The test treats an empty return as success; the checks below read the file it wrote.
            Assert.Equal("", new Database().CreateDatabase(url, "anna", "s3cret@home", "/tmp/Proom"));

            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SYMEZA", "PROOM", "Parameters.txt");
            // Lines without '=' are skipped and each key ends at the first '=', so a value that
            // itself contains '=' is kept whole; a repeated key would make ToDictionary throw.
            var values = File.ReadAllLines(file).Where(l => l.Contains("=")).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
            Assert.Equal(url, Crypting.Decrypt(values["URL"]));
            Assert.Equal("anna", Crypting.Decrypt(values["USER"]));
            Assert.Equal("s3cret@home", Crypting.Decrypt(values["PASSWORD"]));
            // FOLDER is compared as plain text, while URL, USER and PASSWORD must go through
            // Crypting.Decrypt to match.
            Assert.Equal("/tmp/Proom", values["FOLDER"]);
        }

        [Fact]
        public void InsertSmtpAccountReturnsTheCodeOfAMissingArgument()
        {
            var smtp = new Smtp();
            Assert.Equal("-1", smtp.InsertSmtpAccount("", "db", "smtp", "25", "user", "pw", "a@b.c"));
            Assert.Equal("-4", smtp.InsertSmtpAccount("server", "db", "smtp", "x", "user", "pw", "a@b.c"));
            // The expected code is -12 even though the port is empty too, so this pins which of
            // the two checks wins.
            Assert.Equal("-12", smtp.InsertSmtpAccount("server", "db", "smtp", "", "user", "pw", null));
        }

        [Fact]
        public void CryptoHandlerChecksumAndHashAreStableAndDifferPerInput()
        {
            Guid file = new Guid("5b0e6c1e-3f4a-4c1d-9a51-2f6c8e0d7a11"), member = new Guid("9d2f4b7a-1c3e-4f5a-8b6d-0e1f2a3b4c5d");
            var checksum = CryptoHandler.CalculateChecksum(file, member, false, false);
            Assert.Equal(3, checksum.Length);
            Assert.Equal(checksum, CryptoHandler.CalculateChecksum(file, member, false, false));
            // Flipping only the first boolean must change the checksum, so that flag feeds into
            // it.
            Assert.NotEqual(checksum, CryptoHandler.CalculateChecksum(file, member, true, false));

            var hash = CryptoHandler.CryptPassword(member, "secret");
            Assert.Equal(hash, CryptoHandler.CryptPassword(member, "secret"));
            Assert.NotEqual(hash, CryptoHandler.CryptPassword(member, "other"));
        }
    }
}
