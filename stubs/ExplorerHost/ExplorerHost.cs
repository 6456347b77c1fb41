// Stand-in for Internet Explorer as the host of the band: it loads the page named on the command
// line, sites the bar in its browser, shows it as a toolbar and the status text below.
using System;
using System.Drawing;
using System.Windows.Forms;
using BandObjectsLib;

namespace ExplorerHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.ThreadException += (sender, e) => MessageBox.Show(e.Exception.GetBaseException().Message);
            var page = new HtmlAgilityPack.HtmlDocument();
            page.Load(args[0]);
            var browser = new Browser { Document = page };
            var bar = new LrfAppenderBar.LrfAppenderBar { Dock = DockStyle.Top };
            bar.SetSite(browser);
            var statusBar = new StatusBar { Dock = DockStyle.Bottom };
            browser.StatusTextChange += (sender, e) =>
            {
                statusBar.Text = browser.StatusText;
                statusBar.Refresh();
            };

            var band = (BandObjectAttribute)Attribute.GetCustomAttribute(bar.GetType(), typeof(BandObjectAttribute));
            var window = new Form { Text = band.Name, ClientSize = new Size(bar.MinSize.Width, 120) };
            window.Controls.Add(bar);
            window.Controls.Add(statusBar);
            Application.Run(window);
        }
    }
}
