/*
 * Reads the media, poster and logo URLs from the host's startup parameters, decodes them and
 * builds the Page as the root visual from them. When no debugger is attached, an unhandled
 * exception is marked handled and re-raised in the hosting browser page as a JavaScript Error
 * built with Eval. Its message and stack trace are escaped first so that they stay inside one
 * double-quoted script string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace SilverlightMediaPlayer2
{
    public partial class App : Application
    {

        public App()
        {
            // These handlers are attached before InitializeComponent, so they are already in place
            // while the application resources load.
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string mediaFileUrl = string.Empty;
            string mediaImageUrl = string.Empty;
            string logoUrl = string.Empty;

            // Unknown keys are ignored, and a key absent from InitParams leaves its URL empty,
            // which Page treats as "not given". The web parts percent-encode "%", "," and "=" in
            // each value, so each is decoded here.
            foreach (KeyValuePair<string, string> parameter in e.InitParams)
            {
                // Media file
                if (parameter.Key == "MediaFileUrl")
                    mediaFileUrl = Uri.UnescapeDataString(parameter.Value);

                // Media Image
                if (parameter.Key == "MediaImageUrl")
                    mediaImageUrl = Uri.UnescapeDataString(parameter.Value);

                // Logo Image
                if (parameter.Key == "LogoUrl")
                    logoUrl = Uri.UnescapeDataString(parameter.Value);
            }

            // A key that was not given arrives here as an empty string, and Page then skips that
            // URL.
            this.RootVisual = new Page(mediaFileUrl, mediaImageUrl, logoUrl);
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // With a debugger attached the exception is left unhandled, so the debugger can stop
            // on it.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                e.Handled = true;
                try
                {
                    string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                    // Backslashes are doubled first, so the "\\n" sequences added later are not
                    // doubled again. Double quotes become single quotes so they cannot end the
                    // script string. CRLF is replaced before lone CR and LF, so "a\r\nb" becomes
                    // a, backslash, n, b rather than two line breaks.
                    errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n").Replace("\r", "\\n").Replace("\n", "\\n");
                    // If Eval itself fails, the empty catch discards that exception and the error
                    // is not reported.
                    System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight 2 Application " + errorMsg + "\");");
                }
                catch (System.Exception)
                {
                }
            }
        }

    }
}
