// Stand-in for BandObjectsLib, the library that turns a UserControl into a band object that
// Internet Explorer, Explorer or the taskbar loads through COM. No COM here: the host calls
// SetSite with the browser itself. Only the members that the bar uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BandObjectsLib
{
    [Flags]
    public enum BandObjectStyle { Horizontal = 1, ExplorerToolbar = 2, TaskbarToolBar = 4 }

    [AttributeUsage(AttributeTargets.Class)]
    public class BandObjectAttribute : Attribute
    {
        public BandObjectAttribute(string name, BandObjectStyle style)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public string HelpText { get; set; }
    }

    public class BandObject : UserControl
    {
        public Size MinSize { get; set; }
        protected Browser Explorer { get; private set; }

        public void SetSite(Browser browser)
        {
            Explorer = browser;
        }
    }
}
