/*
 * Starts the configuration tool: it prepares the native DLL search path and the working directory,
 * shows a splash form, then runs the single MainForm instance as the message loop. The splash form
 * is kept in a static field so the MainForm initialized event can close it, and an idle handler
 * refreshes the title bar while the loop runs.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;

namespace ZalnoLor
{
    static class Program
    {
        static SplashForm _splashForm = null;
        
        [DllImport("kernel32.dll", SetLastError=true)]
        static extern bool SetDllDirectory(string lpPathName);
        
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // For correct loading of iPIX libraries, the dll directory of the process is set to the iPIX subdirectory
            SetDllDirectory( Path.Combine(dir, "iPIX") );
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // This must run before ConfigurationPath is read below.
            ConfToolGlobals.InitializeValues();

            // Change current directory to the Logs directory of the configuration
            try{
                var logDirectory = Path.Combine(ConfToolGlobals.ConfigurationPath, "Logs");
                Directory.CreateDirectory(logDirectory);
                Directory.SetCurrentDirectory(logDirectory);
            } catch(Exception){
                // If the Logs directory cannot be created or entered, the executable's own
                // directory becomes the working directory instead.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
                

            _splashForm = new SplashForm();
            _splashForm.Show();

            // The handler is subscribed before GetInstance so it is attached even if the event is
            // raised while the instance is being created.
            MainForm.InitializedEvent += new MainForm.InitializedHandler(mainForm_InitializedEvent);
            MainForm mainForm = MainForm.GetInstance();
            Application.Idle += Application_Idle;
            Application.Run(mainForm);



        }

        #region Application Events
        static void mainForm_InitializedEvent()
        {
            _splashForm.Close();
        }

        static void Application_Idle(object sender, EventArgs e)
        {
            // This runs each time the message queue empties, so the title bar is refreshed
            // repeatedly while the form is open.
            if(MainForm.GetInstance() != null)
                MainForm.GetInstance().UpdateTitlebar(false);
        }
        #endregion Application Events
    }
}
