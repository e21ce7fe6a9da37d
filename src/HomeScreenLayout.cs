using System;
using System.Text;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace ticker_app
{
    /// <summary>
    /// Adds a quote plugin to a copy of the current home-screen layout file and, if the user
    /// agrees, makes that copy the active layout.
    /// </summary>
    public class HomeScreenLayout
    {
        /// <summary>
        /// These imports come from Coredll.dll, so this class only works where that library exists.
        /// </summary>
        [DllImport("Coredll.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("Coredll.dll")]
        public static extern bool PostMessage(
                    IntPtr hWnd,      // Handle of the window receiving the message
                    uint Msg,         // Specifies the message
                    uint wParam,      // Specifies additional message information
                    uint lParam       // Specifies additional message information
        );

        private StringBuilder newLayout;
        private string currLayout;
        private string currLayoutFile;
        private string newLayoutFile;

        public HomeScreenLayout()
        {
        }

        /// <summary>
        /// Any "stockticker" text already in the layout, in any letter case, counts as installed
        /// and nothing is written. The original file is only read; changes go to a copy in the same
        /// folder whose name is "STQ." plus the original file name.
        /// </summary>
        public void AddPlugin(string pluginDesc, int pluginPos)
        {
            //define local variables
            RegistryKey key;
            StreamReader sr;
            StreamWriter sw;

            //open the registry
            key = Registry.CurrentUser.OpenSubKey("ControlPanel\\Home", false);
            currLayoutFile = (string)key.GetValue("Scheme");
            key.Close();

            //open the layout file
            sr = new StreamReader(currLayoutFile);
            currLayout = sr.ReadToEnd();
            sr.Close();

            //got a layout! now lets add a new plugin >_>
            newLayout = new StringBuilder(currLayout);

            //these vairables are mainly designated to act as find string variables
            int loc = 0;
            int offset = 0;

            //check if stockticker exists in the xml file
            loc = currLayout.IndexOf("stockticker", offset, StringComparison.OrdinalIgnoreCase);
            if (loc != -1)
            {
                //term exists so stop
                return;
            }

            //get position at first label tag to show stockticker in the nav bar
            loc = 0;
            offset = 0;
            while ((loc = newLayout.ToString().IndexOf("</title>", offset, StringComparison.OrdinalIgnoreCase)) != -1)
            {
                newLayout.Insert(loc, " + STQ");
                // Skip the 6 inserted characters plus the 8 of "</title>", so each title tag is
                // marked once.
                offset = loc + 7 + 7;
            }

            //find end of pluginPos
            loc = 0;
            offset = 0;
            // With enough "<plugin" matches, loc ends at the start of match pluginPos+1, so
            // pluginPos 2 inserts before the third. Otherwise the plugin goes after the next
            // "</plugin>" (7 + 2 is its 9 characters). With neither, nothing is written.
            for (int i = 0; i <= pluginPos; i++)
            {
                loc = newLayout.ToString().IndexOf("<plugin", offset, StringComparison.OrdinalIgnoreCase);
                if (loc != -1)
                {
                    offset = loc + 7;
                }
                else
                {
                    loc = newLayout.ToString().IndexOf("</plugin>", offset, StringComparison.OrdinalIgnoreCase);
                    if (loc != -1)
                    {
                        loc = loc + 7 + 2;
                        break;
                    }
                    else
                    {
                        //could not find point to insert plugin
                        break;
                    }
                }
            }
            //got "end of place to insert plugin at"
            //>_>
            if (loc != -1)
            {
                newLayout.Insert(loc, pluginDesc);

                // Element 0 is skipped. For a path such as "\Windows\a.xml" it is empty, giving
                // "\Windows\STQ.a.xml".
                string[] fileName = currLayoutFile.Split(new Char[] { '\\' });
                string newFileName = "STQ." + fileName[fileName.Length - 1];
                newLayoutFile = "";
                for (int i = 1; i < fileName.Length - 1; i++)
                {
                    newLayoutFile += "\\" + fileName[i];
                }
                newLayoutFile += "\\" + newFileName;

                // A failure here shows the error text. The registry is only changed on the new
                // thread, after a Yes.
                try
                {
                    // write the modified layout to file
                    using (sw = new StreamWriter(newLayoutFile))
                    {
                        sw.Write(newLayout);
                        sw.Close();
                    }

                    DialogResult res = MessageBox.Show(
                        "A new home screen layout is being created to include STQ. " +
                        "Please select \"Yes\" to continue, \"No\" to skip.\r\n\r\n" +
                        "You can always switch back to your original home screen layout " +
                        "in \"Start->Settings->Home Screen\" menu.",
                        "STQ [Options]",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1);

                    if(res == DialogResult.Yes)
                    {
                        Thread t = new Thread(new ThreadStart(UpdateHomeScreenThread));
                        t.Start();
                    }
                }
                catch
                {
                    MessageBox.Show("A new home screen layout cannot be created to include STQ.\r\n\r\n" +
                        "Please switch to a different home screen layout and try again.");
                }

            }//done adding plugin ^_^

        }


        /// <summary>
        /// Scheme is written before the message is posted so the refresh sees the new path. 0x001A
        /// is WM_SETTINGCHANGE, and PostMessage returns without waiting for it to be handled.
        /// </summary>
        private void UpdateHomeScreenThread()
        {
            RegistryKey key;
            //get a handle to the desktop window and open registry
            IntPtr hWnd = HomeScreenLayout.GetDesktopWindow();
            key = Registry.CurrentUser.OpenSubKey("ControlPanel\\Home", true);
            
            // now update the registry with new layout file
            key.SetValue("Scheme", newLayoutFile);
            key.Close();

            //send a message to the desktop window to refresh
            PostMessage(hWnd, 0x001A, 0, 1);
        }
    }
}
