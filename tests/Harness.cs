using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// One UI thread for every window test, as Main runs the program: an STA thread with its own
/// message loop. Tests run code on it with Run, and start clicks that may open a modal dialog with
/// Post.
/// </summary>
static class Ui
{
    static readonly Control marshal;

    static Ui()
    {
        var ready = new ManualResetEvent(false);
        Control created = null;
        var thread = new Thread(() =>
        {
            Application.EnableVisualStyles();
            created = new Control();
            created.CreateControl();
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.WaitOne();
        marshal = created;
    }

    public static T Run<T>(Func<T> action) { return (T)marshal.Invoke(action); }

    public static void Run(Action action) { marshal.Invoke(action); }

    public static void Post(Action action) { marshal.BeginInvoke(action); }

    // Waits, away from the UI thread, until the condition holds on it.
    public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!Run(condition))
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("Gelmedi: " + what);
            Thread.Sleep(40);
        }
    }

    // Waits for a modal dialog over the window and closes it with the given answer; returns its
    // caption.
    public static string Answer(DialogResult answer, Form owner)
    {
        Form dialog = null;
        WaitFor(() => (dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form != owner && form.Modal && form.Visible)) != null, "iletişim kutusu");
        return Run(() => { var caption = dialog.Text; dialog.DialogResult = answer; return caption; });
    }
}

/// <summary>
/// A Studio window opened behind the sign-in as Main opens it, with its own profile folder, so the
/// engine stand-in keeps its files there. Private members are reached by name.
/// </summary>
sealed class Window : IDisposable
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
    public static readonly Type Studio = typeof(StudioProfile).Assembly.GetType("Studio");
    public readonly Form Form;
    public readonly string Root;

    public Window(Action<string> prepare = null)
    {
        Root = Profile.NewRoot();
        if (prepare != null) prepare(Root);
        Form = Ui.Run(() =>
        {
            // The thumbnail cache is static, so what an earlier test read is dropped with its profile.
            ((Dictionary<string, byte[]>)Studio.GetField("videoThumbnails", Members).GetValue(null)).Clear();
            var studio = (Form)Studio.GetMethod("Start", Members).Invoke(null, null);
            studio.Show();
            return studio;
        });
        Ui.WaitFor(() => Field<bool>("videoStyleLoaded") && Field<Label>("envText").Text.Contains("Okundu"), "ilk durum");
    }

    public T Field<T>(string name) { return (T)Studio.GetField(name, Members).GetValue(Form); }

    public void SetField(string name, object value) { Ui.Run(() => Studio.GetField(name, Members).SetValue(Form, value)); }

    // Calls a private method on the UI thread; a returned task is awaited there.
    public object Call(string name, params object[] args)
    {
        var method = Studio.GetMethods(Members).Single(candidate => candidate.Name == name && candidate.GetParameters().Length == args.Length);
        var task = Ui.Run(() => method.Invoke(method.IsStatic ? null : Form, args));
        if (task is Task pending)
        {
            pending.Wait(TimeSpan.FromSeconds(30));
            var result = task.GetType().GetProperty("Result");
            return result == null ? null : result.GetValue(task);
        }
        return task;
    }

    // A request straight to the engine through the window's own pipe.
    public Dictionary<string, object> Engine(string path, Dictionary<string, object> data = null)
    {
        return (Dictionary<string, object>)Call("Call", path, true, data, null);
    }

    public void Tab(int index)
    {
        Ui.Run(() => ((Button)Field<System.Collections.IList>("tabButtons")[index]).PerformClick());
    }

    // The command button with this caption on a tab, as the shortcut list finds it.
    public Button Button(int tab, string caption)
    {
        return Ui.Run(() => ((IEnumerable<Button>)Studio.GetMethod("CommandButtons", Members).Invoke(Form, new object[] { Field<List<Panel>>("tabPages")[tab] })).Single(button => button.Text == caption));
    }

    // Clicks as a user does, on the tab's page; the click's own work may go on after it returns.
    public void Press(int tab, string caption)
    {
        Tab(tab);
        var button = Button(tab, caption);
        Ui.Post(() => button.PerformClick());
    }

    public string Status { get { return Ui.Run(() => Field<Label>("status").Text); } }

    public ListView Videos { get { return Field<ListView>("videos"); } }

    // Tags made into finished videos by the engine stand-in, listed in the preview.
    public void Produce(params string[] topics)
    {
        foreach (var topic in topics) Engine("api/topics/add", new Dictionary<string, object> { { "name", topic } });
        Engine("generate");
        Ui.WaitFor(() => Videos.Items.Count == topics.Length && Videos.Items.Cast<ListViewItem>().All(entry => ((string)Studio.GetMethod("Get", Members).Invoke(null, new object[] { Studio.GetNestedType("Item", Members).GetField("Row").GetValue(entry.Tag), "duration" })).Length > 0), "hazır videolar", 60);
    }

    public void Dispose()
    {
        Ui.Run(() => { if (!Form.IsDisposed) Form.Close(); });
    }
}

// Each test's profile lives in a fresh temporary folder; Mono reads local application data from
// XDG_DATA_HOME.
static class Profile
{
    public static string NewRoot()
    {
        var home = Path.Combine(Path.GetTempPath(), "studio-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        Directory.CreateDirectory(StudioProfile.Root);
        return StudioProfile.Root;
    }
}
