/*
 * Runs a command on a background thread while a modal wait dialog is shown, then passes the
 * command's integer result to a callback on the main dispatcher thread. Execute moves onto
 * MainDispatcher, builds an instance holding the command, callback and title, and calls
 * ShowWaitDialog. ShowWaitDialog starts the worker thread and then blocks in ShowDialog. The
 * worker runs the command and sends ProcessCallback back through MainDispatcher, which calls the
 * callback and then closes the dialog. MainDispatcher is shared static state and must be assigned
 * before Execute is called.
 */
using TelriRo;
using System;
using System.Threading;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace BelveTro.Model
{
    public class CommandCallback
    {
        private static Dispatcher gDispatcher;

        public static Dispatcher MainDispatcher
        {
            get
            {
                return gDispatcher;
            }
            set
            {
                gDispatcher = value;
            }
        }

        public delegate void CallbackDelegate(int retVal);
        public delegate int CommandDelegate();

        private CommandDelegate aCommand;
        private CallbackDelegate aCallback;
        private string aTitle;
        private WaitDialog waitDialog;

        public CommandCallback(CommandDelegate command, CallbackDelegate callback, string title)
        {
            aCommand = command;
            aCallback = callback;
            aTitle = title;
        }

        private void ProcessCallback(int retVal)
        {
            if (aCallback != null)
            {
                // A null callback is allowed; the dialog still closes below.
                aCallback.Invoke(retVal);
            }

            if (waitDialog != null)
            {
                waitDialog.Close();
            }
        }

        private void RunAndCallback()
        {
            int retVal;
            try
            {
                retVal = aCommand();
            }
            catch (Exception)
            {
                // A command that throws reports -1, so the callback still runs and the dialog closes.
                retVal = -1;
            }

            // Report the result on the main dispatcher thread
            MainDispatcher.Invoke(new Action(() => {
                ProcessCallback(retVal);
            }));
        }

        private void ShowWaitDialog()
        {
            var aThread = new Thread(new ThreadStart(this.RunAndCallback));
            // IsBackground lets the process exit even while a command is still running.
            aThread.Priority = ThreadPriority.Highest;
            aThread.IsBackground = true;
            aThread.Start();

            waitDialog = new WaitDialog(aTitle);
            // Blocks here until ProcessCallback closes the dialog from the dispatcher.
            waitDialog.ShowDialog();
        }

        public static void Execute(CommandDelegate command, CallbackDelegate callback, string title, BusyIndicator busyIndicator)
        {
            MainDispatcher.Invoke(new Action(() => {
                CommandCallback cmd = new CommandCallback(command, callback, title);
                cmd.ShowWaitDialog();
            }));
        }
    }
}
