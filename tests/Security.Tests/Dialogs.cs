using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Answers the forms that a user action opens, from a timer that ticks inside their modal loops
internal static class Dialogs
{
    // Runs the action; each message box it opens is read and answered with reply where it has
    // that button (else OK), each other new form is handed to answer. Returns "caption|text".
    public static List<string> Run(Action action, Action<Form> answer = null, string reply = "OK")
    {
        List<string> messages = new List<string>();
        HashSet<Form> seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
        using (Timer timer = new Timer())
        {
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Visible || !seen.Add(form))
                    {
                        continue;
                    }
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        messages.Add(form.Text + "|" + text.GetValue(form));
                        (FindButton(form, reply) ?? FindButton(form, "OK")).PerformClick();
                    }
                    else if (answer != null)
                    {
                        answer(form);
                    }
                }
            };
            timer.Start();
            action();
        }
        return messages;
    }

    // Sets one of the stand-ins' settings until disposed
    public static IDisposable Setting(string name, string value)
    {
        string saved = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
        return new Restore(() => Environment.SetEnvironmentVariable(name, saved));
    }

    // The main window as Program opens it, with the start messages answered
    public static MainForm OpenMainForm(List<string> messages = null)
    {
        MainForm form = null;
        List<string> shown = Run(() => form = new MainForm());
        if (messages != null)
        {
            messages.AddRange(shown);
        }
        form.Show();
        return form;
    }

    // Clicks one of the main window's buttons, named by its field, and answers what it opens
    public static List<string> Click(MainForm form, string button, Action<Form> answer = null, string reply = "OK")
    {
        FieldInfo field = typeof(MainForm).GetField(button, BindingFlags.Instance | BindingFlags.NonPublic);
        return Run(((Button)field.GetValue(form)).PerformClick, answer, reply);
    }

    // Fills in a dialog's text field and presses one of its buttons
    public static void Fill(Form dialog, string field, string text, string button = "OK")
    {
        Find<Control>(dialog, field).Text = text;
        FindButton(dialog, button).PerformClick();
    }

    // Chooses a folder in Mono's folder dialog and presses OK
    public static void ChooseFolder(Form dialog, string folder)
    {
        FieldInfo owner = dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic);
        ((FolderBrowserDialog)owner.GetValue(dialog)).SelectedPath = folder;
        FindButton(dialog, "OK").PerformClick();
    }

    public static Button FindButton(Control parent, string text)
    {
        return parent.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == text);
    }

    // A control of a form by its name
    public static T Find<T>(Form form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }
}

internal sealed class Restore : IDisposable
{
    private readonly Action undo;

    public Restore(Action undo)
    {
        this.undo = undo;
    }

    public void Dispose()
    {
        undo();
    }
}
