/*
 * Restores settings from a backup config into a fresh config file of the same name, given the
 * fresh file's path; the backup is that path plus ".bak". Both files are loaded as XML, and the
 * backup's connectionStrings element replaces the fresh one, with SqlServerCe 3.5 references
 * rewritten to 4.0. Then the backup's applicationSettings contents overwrite the fresh ones. Each
 * change saves the fresh file in place, and any exception ends the run silently.
 */
using System;
using System.Linq;
using System.Xml;

namespace ManageConfigFile
{
    internal static class Program
    {
        public static void Main(string[] args)
        {
            // Any argument count other than one prints usage and exits.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage:   ManageConfigFile.exe <path-to-backup-file> Example:  ManageConfigFile.exe app.config\r\n                                                NOTE: app.config.bak must exist");
                return;
            }

            var msiFilePath = args[0];

            try
            {
                var oldConfigPath = msiFilePath + ".bak";

                // If either file is absent, the program exits without output.
                if (!System.IO.File.Exists(oldConfigPath) || !System.IO.File.Exists(msiFilePath))
                {
                    return;
                }

                var oldDoc = new XmlDocument();
                oldDoc.Load(oldConfigPath);

                var newDoc = new XmlDocument();
                newDoc.Load(msiFilePath);

                var oldConnectionString = GetFristNodeByElementName(oldDoc, "connectionStrings");
                var newConnectionString = GetFristNodeByElementName(newDoc, "connectionStrings");

                if (newConnectionString != null && oldConnectionString != null && newConnectionString.ParentNode != null)
                {
                    // upgrade the connection string from 3.5 to 4.0 and save changes to the new config
                    var insertPosition = newConnectionString.PreviousSibling;
                    var parentNode = newConnectionString.ParentNode;
                    // The previous sibling is captured before removal so the copy lands in the
                    // same spot; when it is null, InsertAfter puts the copy first among the
                    // parent's children.
                    parentNode.RemoveChild(newConnectionString);

                    // A deep import copies the backup element and its descendants into newDoc,
                    // which it must belong to before insertion.
                    var connectionString = newDoc.ImportNode(oldConnectionString, true);
                    parentNode.InsertAfter(connectionString, insertPosition);
                    // Every occurrence anywhere inside the element is rewritten, not only in one
                    // attribute.
                    connectionString.InnerXml = connectionString.InnerXml.Replace("System.Data.SqlServerCe.3.5", "System.Data.SqlServerCe.4.0");
                    newDoc.Save(msiFilePath);
                }

                var oldAppSettings = GetFristNodeByElementName(oldDoc, "applicationSettings");
                var newAppSettings = GetFristNodeByElementName(newDoc, "applicationSettings");

                if (oldAppSettings != null && newAppSettings != null)
                {
                    // directly change the xml of the applicationSettings node
                    newAppSettings.InnerXml = oldAppSettings.InnerXml;
                    // This saves the whole in-memory document, so the connection-string change
                    // above is kept.
                    newDoc.Save(msiFilePath);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private static XmlNode GetFristNodeByElementName(XmlDocument xmlDocument, string elementName)
        {
            if (xmlDocument == null)
            {
                return null;
            }

            var rootNode = xmlDocument.DocumentElement;
            if (rootNode == null)
            {
                return null;
            }

            // Only direct child elements of the root are searched, matched exactly on Name
            // including any prefix; no match gives null.
            return rootNode.OfType<XmlElement>().FirstOrDefault(xmlElement => xmlElement.Name == elementName);
        }
    }
}
