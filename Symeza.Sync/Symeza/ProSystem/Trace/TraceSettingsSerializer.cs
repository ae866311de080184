/*
 * Saves and loads a TraceSettingsList as a TraceSettings.xml file, by default in a folder under
 * the user's application data directory. The parameterless Serialize and DeSerialize pass that
 * folder to the overloads taking a directory, which join it with the file name. Saving creates the
 * folder when needed and returns false only if that creation fails; errors while writing propagate
 * to the caller. Loading turns a missing file, unreadable content or a root of another type into a
 * new empty list.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Text;

namespace Symeza.ProSystem.Trace
{
    public class TraceSettingsSerializer
    {
        public static string GetLocalConfigFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Symeza\ProomSyncTrace");
        }

        public static string GetLocalConfigFileName()
        {
            return "TraceSettings.xml";
        }

        /// <summary>
        /// Save settings on the pre-defined directory.
        /// </summary>
        public static bool Serialize(TraceSettingsList settings)
        {
            string traceConfigDir = GetLocalConfigFilePath();
            return Serialize(settings, traceConfigDir);
        }

        /// <summary>
        /// Save settings on a user defined directory.
        /// </summary>
        public static bool Serialize(TraceSettingsList settings, string traceConfigDir)
        {
            if (!Directory.Exists(traceConfigDir)) 
            {
                try
                {
                    Directory.CreateDirectory(traceConfigDir);
                }
                catch
                {
                    return false;
                }
            }

            // ToXmlFile either returns 1 or throws, so this is true whenever it returns at all.
            return ToXmlFile(Path.Combine(traceConfigDir, GetLocalConfigFileName()), settings) == 1;
        }

        public static TraceSettingsList DeSerialize()
        {
            return DeSerialize(GetLocalConfigFilePath());
        }

        public static TraceSettingsList DeSerialize(string traceConfigDir)
        {
            string filePath = Path.Combine(traceConfigDir, GetLocalConfigFileName());
            // A missing file is not an error; the caller gets an empty list.
            if (File.Exists(filePath))
            {
                try
                {
                    TraceSettingsList tl = FromXmlFile(filePath);
                    if (tl == null)
                        return new TraceSettingsList();
                    return tl;
                }
                catch
                {
                    return new TraceSettingsList();
                }
            }
            return new TraceSettingsList();

        }
        private static int ToXmlFile(string filename, object TheObject)
        {
            // Passing false overwrites any existing file instead of appending; the file is written
            // as UTF-8.
            using (TextWriter writer = new StreamWriter(filename, false, Encoding.UTF8))
            {
                try
                {
                    // The serializer is built from the runtime type of the object passed in.
                    Type type = TheObject.GetType();
                    XmlSerializer serializer = new XmlSerializer(type);
                    serializer.Serialize(writer, TheObject);
                    writer.Close();
                    return 1;
                }
                catch
                {
                    if (writer != null)
                        writer.Close();
                    // The bare throw keeps the original stack trace for Serialize's caller.
                    throw;
                }
            }
        }

        private static TraceSettingsList FromXmlFile(string filename)
        {
            object TheObject = null;

            try
            {
                using (TextReader reader = new StreamReader(filename))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TraceSettingsList));

                    XmlTextReader xtReader = new XmlTextReader(reader);
                    // A null resolver stops the reader from fetching external DTDs or entities
                    // that the file refers to.
                    xtReader.XmlResolver = null;
                    xtReader.Normalization = false; //Remove automatic CR --> LF replacement
                    TheObject = serializer.Deserialize(xtReader);
                    reader.Close();
                }
            }
            catch
            {
                // Any read or parse failure becomes null, which DeSerialize replaces with an empty
                // list.
                TheObject = null;
            }

            // The as cast yields null instead of throwing when the result is not a
            // TraceSettingsList.
            return TheObject as TraceSettingsList;
        }
    }
}
