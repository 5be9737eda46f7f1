/*
 * Starts the WinForms app unless another process with the same name is already running. Otherwise
 * it raises the .NET thread-pool limits and runs Form1 on this STA thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace RalteTec
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            int instance = 0;
            System.Diagnostics.Process[] proceses = System.Diagnostics.Process.GetProcesses();
            for (int i = 0; i < proceses.Length; i++)
            {
                // ProcessName carries no .exe extension and is lower-cased before the comparison.
                if (proceses[i].ProcessName.ToLower() == "zennevo sia converter")
                {
                    instance++;
                }
            }
            // This process is counted too when its name matches, so a count above one means
            // another copy is running.
            if (instance > 1)
            {
                MessageBox.Show("A program is already running");
            }
            else
            {

                // With a minimum of 10, the pool creates up to ten workers on demand without
                // ramp-up delay. These pool threads run the server's queued receive handling.
                System.Threading.ThreadPool.SetMinThreads(10, 10);
                System.Threading.ThreadPool.SetMaxThreads(100, 100);
                Application.Run(new Form1());
            }

        }
    }
}
