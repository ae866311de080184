/*
 * Validates SMTP settings and writes them into a customer database's gst_GlobalSettings table. It
 * returns a code string: "0" on success, or a negative code for the first missing or malformed
 * argument or for the kind of SQL error hit. The connection uses Windows integrated security, and
 * all statements run on one reused command inside a single transaction. The password is encrypted
 * through Crypting before it is stored. The connection is closed in the finally block whatever the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Symeza.Proteam.Web.Model;

namespace Symeza.Proteam.Deployment.SetupFunctoids
{
    public class Smtp
    {
        /// <summary>
        /// Adds default smtp account to a customer database
        /// </summary>
        /// <param name="databaseServer">The database server.</param>
        /// <param name="databaseName">The database name.</param>
        /// <param name="smtpServer">The smtp server.</param>
        /// <param name="smtpPort">The smtp port.</param>
        /// <param name="smtpUser">The smtp user.</param>
        /// <param name="smtpPassword">The smtp password.</param>
        /// <param name="smtpSenderEMail">The smtp sender e mail.</param>
        /// <returns>String code to indicate the result: 0 = SUCCESS, otherwise failed</returns>
        public string InsertSmtpAccount(string databaseServer, string databaseName, string smtpServer, string smtpPort, string smtpUser, string smtpPassword, string smtpSenderEMail)
        {
            // Stays "0" only if every statement runs and the commit succeeds; both catch blocks
            // overwrite it.
            string returnValue = "0";
            // Formatted onto every setting id below, so changing it changes which rows are deleted
            // and inserted.
            string suffix = string.Empty;

            // Declared outside the try so the catch can roll back and the finally can close
            // whatever was opened.
            SqlConnection connection = null;
            SqlTransaction transaction = null;

            // Checks run in order and the first failure returns, so with both server and user
            // empty the result is "-3", not "-5".
            if (string.IsNullOrEmpty(databaseServer))
            {
                return "-1"; //missing_dbserver;
            }

            if (string.IsNullOrEmpty(databaseName))
            {
                return "-2"; //missing_dbname;
            }

            if (string.IsNullOrEmpty(smtpServer))
            {
                return "-3"; //missing_smtp_server;
            }

            int port = 0;

            // An empty port is accepted and leaves port at 0, which later skips the SMTPPort rows;
            // text that does not parse, such as "25a", returns "-4".
            if (!string.IsNullOrEmpty(smtpPort) && !int.TryParse(smtpPort, out port))
            {
                return "-4"; //invalid_smpt_port;
            }

            if (string.IsNullOrEmpty(smtpUser))
            {
                return "-5"; //missing_smtp_username;
            }

            if (string.IsNullOrEmpty(smtpPassword))
            {
                return "-6"; //missing_smtp_password;
            }

            if (string.IsNullOrEmpty(smtpSenderEMail))
            {
                return "-12";
            }

            try
            {
                List<string> queries = new List<string>();
                connection = new SqlConnection();
                SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
                connectionStringBuilder.DataSource = databaseServer;
                connectionStringBuilder.InitialCatalog = databaseName;
                // Authenticates as the Windows account of the running process; no SQL login is put
                // in the connection string.
                connectionStringBuilder.IntegratedSecurity = true;
                connection.ConnectionString = connectionStringBuilder.ConnectionString;
                connection.Open();

                SqlCommand cmd = new SqlCommand();
                cmd.Connection = connection;
                // Begun before any statement so that all deletes and inserts commit or fail as one
                // unit.
                transaction = connection.BeginTransaction();
                cmd.Transaction = transaction;

                // Parameters are added once and the same set goes with every statement; each query
                // uses only the names it references.
                cmd.Parameters.AddWithValue("@mailServer", smtpServer);
                cmd.Parameters.AddWithValue("@smtpAccount", smtpUser);
                // Only the encrypted form of the password goes into a parameter.
                cmd.Parameters.AddWithValue("@smtpPassword", Crypting.Encrypt(smtpPassword, Crypting.CreatePrivateKey()));
                cmd.Parameters.AddWithValue("@smtpPort", port);
                cmd.Parameters.AddWithValue("@smtpSenderEmail", smtpSenderEMail);

                // Each setting is written as a delete of its id followed by an insert, so running
                // this again replaces rows instead of duplicating them.
                queries.Add(string.Format("DELETE FROM gst_GlobalSettings where c_id like 'MailServer{0}'", suffix));
                queries.Add(string.Format("INSERT INTO gst_GlobalSettings(c_id,u_cli_id,c_string) VALUES ('MailServer{0}','00000000-0000-0000-0000-000000000000',@mailServer)", suffix));

                queries.Add(string.Format("DELETE FROM gst_GlobalSettings where c_id like 'SMTPAccount{0}'", suffix));
                queries.Add(string.Format("INSERT INTO gst_GlobalSettings(c_id,u_cli_id,c_string) VALUES ('SMTPAccount{0}','00000000-0000-0000-0000-000000000000',@smtpAccount)", suffix));

                queries.Add(string.Format("DELETE FROM gst_GlobalSettings where c_id like 'SMTPPassword{0}'", suffix));
                queries.Add(string.Format("INSERT INTO gst_GlobalSettings(c_id,u_cli_id,c_string) VALUES ('SMTPPassword{0}','00000000-0000-0000-0000-000000000000',@smtpPassword)", suffix));

                // Port rows are written only for a positive port; with port 0 any existing
                // SMTPPort row is left untouched.
                if (port > 0)
                {
                    queries.Add(string.Format("DELETE FROM gst_GlobalSettings where c_id like 'SMTPPort{0}'", suffix));
                    // The port goes into the i_int column, while the other settings use c_string.
                    queries.Add(string.Format("INSERT INTO gst_GlobalSettings(c_id,u_cli_id,i_int) VALUES ('SMTPPort{0}','00000000-0000-0000-0000-000000000000',@smtpPort)", suffix));
                }

                queries.Add(string.Format("DELETE FROM gst_GlobalSettings where c_id like 'SMTPSenderEmail{0}'", suffix));
                queries.Add(string.Format("INSERT INTO gst_GlobalSettings(c_id,u_cli_id,c_string) VALUES ('SMTPSenderEmail{0}','00000000-0000-0000-0000-000000000000',@smtpSenderEmail)", suffix));
                
                // Statements run in list order, replacing CommandText on the shared command each
                // time.
                foreach (string query in queries)
                {
                    cmd.CommandText = query;
                    cmd.ExecuteNonQuery();
                }
                // Reached only if no ExecuteNonQuery threw, so a failing statement leaves the
                // transaction uncommitted.
                transaction.Commit();
            }
            catch (SqlException sqlEx)
            {
                // Maps SQL Server error numbers to result codes; any number not listed gives
                // "-11".
                switch (sqlEx.Number)
                {
                    case 2:
                        returnValue = "-8"; //conection_failed;
                        break;
                    case 208:
                        returnValue = "-9"; //missing_tables;
                        break;
                    case 4060:
                        returnValue = "-10"; //database_error;
                        break;
                    default:
                        returnValue = "-11"; //general_error;
                        break;
                }

            }
            catch (Exception)
            {
                // The transaction is null when the failure happened before BeginTransaction ran.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                returnValue = "-11"; //general error
            }
            finally
            {
                // Runs on success and after either catch, closing the connection opened above.
                if (connection != null)
                {
                    connection.Close();
                }
            }

            return returnValue;
        }
    }
}
