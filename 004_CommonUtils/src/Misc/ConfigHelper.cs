/*
 * Replaces the connectionStrings element of one XML config file with the one from another file,
 * keeping its position among its siblings, then saves the target. Nothing happens when either file
 * is missing or either document lacks the element, and any exception during load, edit or save is
 * swallowed, so callers get no signal of success.
 */
using System;
using System.IO;
using System.Xml;

namespace Common.Utils.Misc
{
    public static class ConfigHelper
    {
        public static void CopyConnectionStringFromBackup(string sourceConfigFile, string targetConfigFile, Action<XmlNode>? connectionStringNodeAction = null)
        {
            try
            {
                if (!File.Exists(sourceConfigFile) || !File.Exists(targetConfigFile))
                    return;

                XmlDocument backupConfig = new XmlDocument();
                // A null XmlResolver keeps the loader from resolving external DTDs or entities.
                backupConfig.XmlResolver = null;
                backupConfig.Load(sourceConfigFile);
                XmlNode? backupConnectionStringNode = GetConnectionStringNode(backupConfig);

                XmlDocument targetConfig = new XmlDocument();
                targetConfig.XmlResolver = null;
                targetConfig.Load(targetConfigFile);
                XmlNode? targetConnectionStringNode = GetConnectionStringNode(targetConfig);

                XmlNode? connectionStringRootNode = null;

                if (targetConnectionStringNode != null && backupConnectionStringNode != null)
                {
                    // The sibling is captured before removal so the imported node goes back in the
                    // same place; when it is null, InsertAfter puts the node first among the
                    // parent's children.
                    XmlNode? previousSibling = targetConnectionStringNode.PreviousSibling;
                    connectionStringRootNode = targetConnectionStringNode.ParentNode;
                    connectionStringRootNode.RemoveChild(targetConnectionStringNode);

                    // ImportNode with deep set to true copies the element and all its descendants
                    // into targetConfig, since a node from another document can't be inserted
                    // directly.
                    XmlNode importedNode = targetConfig.ImportNode(backupConnectionStringNode, true);
                    connectionStringRootNode.InsertAfter(importedNode, previousSibling);
                    
                    // The callback can edit the imported node before the file is written.
                    if (connectionStringNodeAction != null)
                        connectionStringNodeAction(importedNode);

                    targetConfig.Save(targetConfigFile);
                }
            }
            catch(Exception)
            {}
        }

        /// <summary>
        /// Searches only the direct children of the root element and returns the first element
        /// named exactly connectionStrings, compared case-sensitively.
        /// </summary>
        public static XmlNode? GetConnectionStringNode(XmlDocument xmlFile)
        {
            foreach (var item in xmlFile.DocumentElement!)
            {
                if (item is XmlElement xmlItem && xmlItem.Name == "connectionStrings")
                    return xmlItem;
            }

            return null;
        }


    }
}
