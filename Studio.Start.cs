using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

internal sealed partial class Studio : Form
{
    [STAThread]
    static void Main()
    {
        Application.EnableVisualStyles();
        using (var login = LoginWindow())
            if (login.ShowDialog() != DialogResult.OK) return;
        Studio studio;
        try { studio = Start(); }
        catch (IOException error) { MessageBox.Show(error.Message, StudioInstallation.Name, MessageBoxButtons.OK, MessageBoxIcon.Error); return; }
        using (studio) Application.Run(studio);
    }

    // The window with its engine started, its publishing front joined to the engine and its state
    // polled.
    static Studio Start()
    {
        var studio = new Studio();
        studio.StartBackend();
        StudioMedia.engine = (path, data, file) => studio.Call(path, true, data, file).GetAwaiter().GetResult();
        studio.timer.Start();
        return studio;
    }

    /// <summary>
    /// The sign-in window on the studio backdrop: the licence key on first use, which saves the
    /// profile with the password and the current .env, and later the password alone.
    /// </summary>
    static Form LoginWindow()
    {
        byte[] profile = StudioProfile.Read();
        var form = new Form { Text = StudioInstallation.Name, Icon = StudioIcon, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(440, 270), Font = new Font("Segoe UI", 10) };
        var backdrop = new LoginBackdrop { Dock = DockStyle.Fill };
        var fields = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(40, 24, 40, 0), BackColor = Color.Transparent };
        var licence = new TextBox { Width = 340, AccessibleName = "Lisans anahtarı" };
        var password = new TextBox { Width = 340, UseSystemPasswordChar = true, AccessibleName = "Parola" };
        var message = new Label { Width = 340, Height = 40, ForeColor = Ink, BackColor = Color.Transparent };
        var enter = new StudioButton("Giriş", true) { Width = 100 };
        enter.Click += delegate
        {
            try
            {
                if (profile == null)
                {
                    string config = Path.Combine(StudioProfile.Root, ".env");
                    StudioProfile.Save(password.Text, StudioProfile.LicenseDigest(licence.Text), File.Exists(config) ? File.ReadAllText(config) : "");
                }
                else if (!StudioProfile.Matches(password.Text, profile)) { message.Text = "Parola yanlış."; return; }
                form.DialogResult = DialogResult.OK;
            }
            catch (Exception error) { message.Text = error.Message; }
        };
        if (profile == null) fields.Controls.AddRange(new Control[] { Caption("Lisans anahtarı"), licence });
        fields.Controls.AddRange(new Control[] { Caption("Parola"), password, enter, message });
        backdrop.Controls.Add(fields);
        form.Controls.Add(backdrop);
        form.AcceptButton = enter;
        return form;
    }

    static Label Caption(string text)
    {
        return new Label { Text = text, AutoSize = true, ForeColor = Ink, BackColor = Color.Transparent, Margin = new Padding(0, 8, 0, 2) };
    }
}
