/*
 * Checks the window frame and its link to the engine process: tab switching, header drag and
 * double-click to maximise, the minimise and close buttons, and engine replies and errors coming
 * back through the pipe. Protected Control handlers are raised by reflection to imitate mouse
 * input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class WindowTests
{
    static void Raise(Control control, string handler, EventArgs args)
    {
        // Calls the named protected On... handler on the control with the given event args.
        typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
    }

    [Fact]
    public void TabsSwitchPagesHeaderMaximisesAndButtonsMinimiseAndClose()
    {
        var window = new Window();
        var pages = window.Field<List<Panel>>("tabPages");
        // Going from tab 2 down to 0 checks that each switch also hides the page shown before.
        for (int tab = 2; tab >= 0; tab--)
        {
            window.Tab(tab);
            Assert.Equal(new[] { tab == 0, tab == 1, tab == 2 }, Ui.Run(() => pages.Select(page => page.Visible).ToArray()));
        }
        var brand = Ui.Run(() => window.Form.Controls.Cast<Control>().SelectMany(control => control.Controls.OfType<Label>()).Single(label => label.Text == window.Form.Text));
        // A mouse-down on the title label precedes the double-click, as a real click would.
        Ui.Run(() => Raise(brand, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 40, 10, 0)));
        Ui.Run(() => Raise(brand, "OnDoubleClick", EventArgs.Empty));
        // Maximised means filling the primary screen's working area, not the whole screen.
        Ui.WaitFor(() => window.Form.Bounds == Screen.PrimaryScreen.WorkingArea, "büyütme", 5);
        // Finds the minimise and close buttons by accessible name in the header bars; indexing
        // relies on Küçült coming before Kapat.
        var controls = Ui.Run(() => window.Form.Controls.Cast<Control>().SelectMany(control => control.Controls.Cast<Control>()).OfType<FlowLayoutPanel>().SelectMany(bar => bar.Controls.OfType<Button>()).Where(button => button.AccessibleName == "Küçült" || button.AccessibleName == "Kapat").ToArray());
        Ui.Run(() => controls[0].PerformClick());
        Ui.WaitFor(() => window.Form.WindowState == FormWindowState.Minimized, "küçültme", 5);
        // Taken before closing, since the form may be disposed afterwards.
        var engine = window.Field<Process>("backend");
        Ui.Run(() => controls[1].PerformClick());
        Assert.True(Ui.Run(() => window.Form.IsDisposed || !window.Form.Visible));
        // Closing must end the backend within three seconds.
        Assert.True(engine.WaitForExit(3000));
    }

    [Fact]
    public void EngineAnswersThroughThePipeAndItsErrorsAreThrownWithItsText()
    {
        using (var window = new Window())
        {
            Assert.Equal("Hazır.", window.Engine("api/state")["status"]);
            // Engine refusals arrive wrapped in an AggregateException whose inner message is the
            // engine's own text.
            var refused = Assert.Throws<AggregateException>(() => window.Engine("api/topics/remove", new Dictionary<string, object> { { "name", "yok" } }));
            Assert.Equal("Etiket bulunamadı.", refused.InnerException.Message);
            // Once StopBackend runs, every call fails with the stopped message.
            Ui.Run(() => window.Call("StopBackend"));
            var stopped = Assert.Throws<AggregateException>(() => window.Engine("api/state"));
            Assert.StartsWith("Üretim motoru durdu.", stopped.InnerException.Message);
        }
    }
}
