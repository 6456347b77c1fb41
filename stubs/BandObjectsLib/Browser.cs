// Stand-in for Internet Explorer's browser object that a band object is sited in: the page
// it holds and its status bar text, which it reports as it changes, as the browser does.
using System;

namespace BandObjectsLib
{
    public class Browser
    {
        private string _statusText;

        public object Document { get; set; }
        public event EventHandler StatusTextChange;

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                if (StatusTextChange != null) StatusTextChange(this, EventArgs.Empty);
            }
        }
    }
}
