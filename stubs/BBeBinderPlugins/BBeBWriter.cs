// Stand-in for BBeBinder's plug-in BBeBinderPlugins.dll: it writes no BBeB/LRF book, only the
// text of the page, or of the element with the given id, added to the target file.
using System;
using System.IO;
using HtmlAgilityPack;

namespace BBeBinderPlugins
{
    public class BBeBWriter
    {
        public void DefaultSaveAs(object document, string fileName, string targetDivId, bool append)
        {
            var page = (HtmlDocument)document;
            var node = string.IsNullOrEmpty(targetDivId) ? page.DocumentNode : page.GetElementbyId(targetDivId);
            if (node == null)
            {
                throw new ArgumentException("the page has no element with id " + targetDivId);
            }

            var text = node.InnerText + Environment.NewLine;
            if (append) File.AppendAllText(fileName, text);
            else File.WriteAllText(fileName, text);
        }
    }
}
