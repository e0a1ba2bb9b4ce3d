/*
 * Checks the sign-in gate and the profile store behind it: the login form refusing an unlisted
 * licence key, the licence digest normalising its input, password matching against a salted
 * profile, size limits when reading profile.dat, and the window opening with the engine answering.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class StartTests
{
    [Fact]
    public void SignInRefusesAnUnlistedLicenceKey()
    {
        // A fresh root, so any file a refused sign-in wrote would show up below.
        Profile.NewRoot();
        var message = Ui.Run(() =>
        {
            using (var login = (Form)Window.Studio.GetMethod("LoginWindow", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null))
            {
                login.Show();
                // Reached by position: the first child of the first control holds the two text
                // boxes, the one button and the labels.
                var fields = login.Controls[0].Controls[0];
                var boxes = fields.Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = "ABCD-1234-EFGH-5678";
                boxes[1].Text = "parola";
                fields.Controls.OfType<Button>().Single().PerformClick();
                // DialogResult stays None, so the form would not close on a refused key.
                Assert.Equal(DialogResult.None, login.DialogResult);
                return fields.Controls.OfType<Label>().Last().Text;
            }
        });
        Assert.Equal("Lütfen lisans anahtarınızı giriniz.", message);
        Assert.False(File.Exists(Path.Combine(StudioProfile.Root, "profile.dat")));
        Assert.False(File.Exists(Path.Combine(StudioProfile.Root, ".env")));
    }

    [Fact]
    public void LicenceDigestIgnoresCaseAndSpacingButNotLetters()
    {
        // Case and extra whitespace are ignored, but a space between letters is kept, so AB CD and
        // ABCD differ.
        Assert.Equal(StudioProfile.LicenseDigest("AB CD"), StudioProfile.LicenseDigest("  ab \t cd "));
        Assert.NotEqual(StudioProfile.LicenseDigest("AB CD"), StudioProfile.LicenseDigest("ABCD"));
        // The digest is 64 lowercase hex characters, and this key's digest is not a valid licence.
        Assert.Matches("^[0-9a-f]{64}$", StudioProfile.LicenseDigest("AB CD"));
        Assert.False(StudioProfile.ValidLicense(StudioProfile.LicenseDigest("AB CD")));
    }

    [Fact]
    public void PasswordMustMatchTheSavedProfile()
    {
        var salt = Enumerable.Range(1, 16).Select(value => (byte)value).ToArray();
        var derive = typeof(StudioProfile).GetMethod("Derive", BindingFlags.Static | BindingFlags.NonPublic);
        // Laid out as 16 salt bytes, then Derive's output, then 64 zero bytes; cut to 111 bytes it
        // is too short, and Matches refuses it as it refuses null.
        var profile = salt.Concat((byte[])derive.Invoke(null, new object[] { "doğru parola", salt })).Concat(new byte[64]).ToArray();
        Assert.True(StudioProfile.Matches("doğru parola", profile));
        Assert.False(StudioProfile.Matches("yanlış parola", profile));
        Assert.False(StudioProfile.Matches("doğru parola", profile.Take(111).ToArray()));
        Assert.False(StudioProfile.Matches("doğru parola", null));
    }

    [Fact]
    public void UnreadableOrOversizedProfileCountsAsNone()
    {
        Profile.NewRoot();
        var path = Path.Combine(StudioProfile.Root, "profile.dat");
        // A 112-byte file of zeros and a 5000-byte file both read as no profile.
        File.WriteAllBytes(path, new byte[112]);
        Assert.Null(StudioProfile.Read());
        File.WriteAllBytes(path, new byte[5000]);
        Assert.Null(StudioProfile.Read());
    }

    [Fact]
    public void BehindTheSignInTheWindowOpensWithTheEngineAnswering()
    {
        using (var window = new Window())
        {
            // At start .env has been read once, the status is ready, the poll timer runs and the
            // backend process is alive.
            Assert.StartsWith(".env · Okundu · ", Ui.Run(() => window.Field<Label>("envText").Text));
            Assert.Equal("Hazır.", window.Status);
            Assert.True(Ui.Run(() => window.Field<Timer>("timer").Enabled));
            Assert.False(window.Field<System.Diagnostics.Process>("backend").HasExited);
        }
    }
}
