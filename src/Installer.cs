/*
 * Holds setup until no process with "devenv" in its name is running. Install first runs the base
 * installation, then asks DevEnvRunning to scan the process list. While a match is found, it shows
 * an OK/Cancel warning, and Cancel aborts setup by throwing. InitializeComponent creates the
 * container that Dispose later releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Windows.Forms;

namespace VSProcess
{
    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find and run this class.
    /// </summary>
    [RunInstaller(true)]
    public class VSProcessDetector : Installer
    {
        private IContainer components;

        public VSProcessDetector()
        {
            this.InitializeComponent();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        ///<summary>
        ///When overridden in a derived class, performs the installation.
        ///</summary>
        ///<param name="stateSaver">An <see cref="T:System.Collections.IDictionary"/> used to save information needed to perform a commit, rollback, or uninstall operation. </param>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // Each OK triggers a fresh scan, so the warning repeats until the process is gone.
            while (DevEnvRunning())
            {
                DialogResult dr = MessageBox.Show("Setup has detected that Visual Studio is currently running.  Please close Visual Studio to continue or click Cancel to exit setup.", "VSTime Setup", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (dr == DialogResult.Cancel)
                {
                    // The thrown InstallException makes the installation fail.
                    throw new System.Configuration.Install.InstallException("User cancelled setup");
                }
            }

        }

        private bool DevEnvRunning()
        {
            bool blnRunning = false;
            Process[] prc = Process.GetProcesses();

            foreach (Process p in prc)
            {
                // The case-sensitive substring match also catches names like "devenv2", and the
                // loop keeps scanning after a match.
                if (p.ProcessName.Contains("devenv"))
                {
                    blnRunning = true;
                }
            }

            return blnRunning;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
