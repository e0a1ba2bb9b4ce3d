using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class StartTests
{
    [Fact]
    public void SignInRefusesAnUnlistedLicenceKey()
    {
        Profile.NewRoot();
        var message = Ui.Run(() =>
        {
            using (var login = (Form)Window.Studio.GetMethod("LoginWindow", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, null))
            {
                login.Show();
                var boxes = login.Controls[0].Controls[0].Controls.OfType<TextBox>().ToArray();
                boxes[0].Text = "ABCD-1234-EFGH-5678";
                boxes[1].Text = "parola";
                login.Controls[0].Controls[0].Controls.OfType<Button>().Single().PerformClick();
                return login.Controls[0].Controls[0].Controls.OfType<Label>().Last().Text;
            }
        });
        Assert.Equal("Lütfen lisans anahtarınızı giriniz.", message);
        Assert.False(File.Exists(Path.Combine(StudioProfile.Root, "profile.dat")));
    }

    [Fact]
    public void BehindTheSignInTheWindowOpensWithTheEngineAnswering()
    {
        using (var window = new Window())
        {
            Assert.StartsWith(".env · Okundu · ", Ui.Run(() => window.Field<Label>("envText").Text));
            Assert.Equal("Hazır.", window.Status);
            Assert.True(window.Field<Timer>("timer").Enabled);
        }
    }
}
