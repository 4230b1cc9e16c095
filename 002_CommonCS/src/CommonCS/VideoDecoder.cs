/*
 * Abstract base for decoders: a subclass implements StartDecoding and uses the WPF targets, stream
 * address, credentials and dispatcher that a caller assigns here.
 */
using System.Windows.Controls;
using System.Windows;
using System.Drawing;


using System.Timers;
using System.Windows.Threading;
using HtmlAgilityPack;

namespace CommonCS
{
    public abstract  class VideoDecoder
    {
       public bool bVideoPlayStarted = false;

        public abstract  void StartDecoding();
        public TextBlock tbStatus {get;set;}
        public string sURL { get; set; }
        public string sVideoStreamPath { get; set; }
        public string sUserName { get; set; }
        public string sPassword { get; set; }
        public MediaElement me { get; set; }
        public System.Windows.Controls.Image img { get; set; }
        public Dispatcher dispatcher { get; set; }
        public H.boolClass bRun { get; set; }
        /// <summary>
        /// Created per decoder as false, unlike bRun, which stays null until assigned.
        /// </summary>
        public H.boolClass bCallerDisposed = new H.boolClass() { bValue = false };
        public string sMessage = string.Empty;
    }


}
