using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ELNODOR.BRILELIN;

namespace Tests
{
    /// <summary>
    /// Creates frmEIS as Main does, shown, with the program's settings in a folder of the test
    /// run's own (settings files and, under Mono, the registry), so runs never touch the user's.
    /// Dialogs the program opens are answered by the actions queued with Answer; the splash is
    /// closed as it opens.
    /// </summary>
    static class ElnodorTestSupport
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "elnodor-tests-" + Guid.NewGuid().ToString("N"));
        static readonly Queue<Action<Form>> answers = new Queue<Action<Form>>();
        static readonly HashSet<Form> answered = new HashSet<Form>();
        static Exception failure;

        static ElnodorTestSupport()
        {
            // The settings files lie under the application data folder, $XDG_CONFIG_HOME here;
            // Mono keeps the current user's registry (the recent files) under a folder it caches
            // on first use.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            // As the README's start command: forms keep their designed size (Mono would widen
            // them to its default font, a window kept between runs each time again).
            Environment.SetEnvironmentVariable("MONO_MWF_SCALING", "disable");
            typeof(Microsoft.Win32.Registry).Assembly.GetType("Microsoft.Win32.KeyHandler")?
                .GetField("user_store", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, Path.Combine(Folder, "registry"));
            // The program looks for its default config in the working folder, beside the exe
            // (its first place, not the test run's shadow copy).
            Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(typeof(frmEIS).Assembly.CodeBase).LocalPath);
        }

        /// <summary>
        /// Runs body on frmEIS started with the command-line file, then closes the window.
        /// </summary>
        public static void Run(string fileToLoad, Action<frmEIS> body)
        {
            answered.Clear();
            failure = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 20 })
            {
                timer.Tick += (s, e) => AnswerOpenDialog();
                timer.Start();
                frmEIS form = new frmEIS(fileToLoad);
                try
                {
                    form.Show();
                    Pump();
                    body(form);
                }
                catch (Exception) when (failure != null)
                {
                    // A dialog that went wrong comes first: what failed after it follows from it.
                }
                finally
                {
                    form.Close();
                    form.Dispose();
                    answers.Clear();
                }
            }
            if (failure != null)
            {
                throw new InvalidOperationException(failure.Message, failure);
            }
        }

        /// <summary>
        /// The next dialog that opens is handed to answer (a message box, a file dialog's
        /// window, the program's own dialogs).
        /// </summary>
        public static void Answer(Action<Form> answer)
        {
            answers.Enqueue(answer);
        }

        static void AnswerOpenDialog()
        {
            // A file dialog shows the same window each time.
            answered.RemoveWhere(f => !f.Visible);
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f is frmSplash || (failure != null && f.Modal))
                {
                    f.Close();
                }
                else if (f.Modal && f.Visible && !answered.Contains(f))
                {
                    answered.Add(f);
                    // A message box keeps its text in msgbox_text under Mono.
                    object text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f);
                    Action<Form> answer = answers.Count > 0 ? answers.Dequeue() : null;
                    // Run from the dialog's own loop, not this tick, so that a dialog the answer
                    // opens is answered too.
                    f.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            if (answer == null)
                            {
                                throw new InvalidOperationException("Unexpected dialog: " + f.Text + ": " + text);
                            }
                            answer(f);
                        }
                        catch (Exception e)
                        {
                            // Thrown here it would end in the program's own error box: kept for
                            // Run to throw, and the dialog closed.
                            failure = failure ?? e;
                            f.Close();
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Lets the window handle what is queued for it.
        /// </summary>
        public static void Pump(int ms = 100)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            while (DateTime.Now < end);
        }

        /// <summary>
        /// Calls a private method of the window, as its menu or button would.
        /// </summary>
        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }

        public static T Get<T>(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (fi != null)
                {
                    return (T)fi.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// Clicks the dialog's button with this text (a message box's "Yes", a form's "OK").
        /// </summary>
        public static void Click(Form dialog, string text)
        {
            Button button = All<Button>(dialog).FirstOrDefault(b => b.Text.Replace("&", "") == text);
            if (button == null)
            {
                throw new InvalidOperationException("No button " + text + " on " + dialog.Text);
            }
            button.PerformClick();
        }

        /// <summary>
        /// Answers the program's open or save file dialog with this path.
        /// </summary>
        public static Action<Form> ChooseFile(FileDialog dialog, string path)
        {
            return f =>
            {
                Get<ComboBox>(dialog, "fileNameComboBox").Text = path;
                Get<Button>(dialog, "openSaveButton").PerformClick();
            };
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T t)
                {
                    yield return t;
                }
                foreach (T inner in All<T>(c))
                {
                    yield return inner;
                }
            }
        }
    }
}
