/*
 * Saves the connection settings to Parameters.txt under LocalApplicationData\SYMEZA\PROOM. URL,
 * user and password go through Crypting.Encrypt, so they are tagged with this machine's UUID. The
 * folder is stored in plain text. Returns an empty string on success or the exception message on
 * failure.
 */
using Symeza.Sync.Proom;
using System;
using System.IO;
using System.Text;

namespace Symeza.Sync.Setup.Functoid
{
    
    public class Database
    {
        public string CreateDatabase(string url, string user, string password, string folder)
        {
            string result = string.Empty;
            
            try
            {

                    string folderName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SYMEZA", "PROOM");
                if (!Directory.Exists(folderName))
                {
                    // Also creates missing parent folders.
                    Directory.CreateDirectory(folderName);
                }

                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("URL={0}", Crypting.Encrypt(url)));
                sb.AppendLine(string.Format("USER={0}", Crypting.Encrypt(user)));
                sb.AppendLine(string.Format("PASSWORD={0}", Crypting.Encrypt(password)));
                sb.AppendLine(string.Format("FOLDER={0}", folder));

                // Overwrites any existing file. AppendLine plus WriteLine leave a blank line at
                // the end.
                StreamWriter sw = new StreamWriter(Path.Combine(folderName, "Parameters.txt"));
                sw.WriteLine(sb.ToString());

                sw.Close();
            }
            catch(Exception ex)
            {
                result = ex.Message;
            }
            return result;

           
        }
    }
}
