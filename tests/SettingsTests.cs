/*
 * Covers the settings tab and the keyboard shortcuts: API keys saved to and removed from .env, the
 * API status cards and their dots, the remembered video style, and shortcuts stored in
 * kisayollar.json. Shortcut boxes are found by accessible name and fed keys through
 * Control.OnKeyDown. Command keys go through the form's ProcessCmdKey as a key-down message from
 * whichever control should hold focus. Files in the window's root are read back to confirm what
 * was written, and dot colours are checked by rendering a label to a bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

public class SettingsTests
{
    static IEnumerable<Control> All(Control parent)
    {
        // Depth-first walk that yields each control before its descendants, so boxes nested in
        // panels are found too.
        return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));
    }

    static TextBox ShortcutBox(Window window, string id)
    {
        // Single throws unless exactly one box carries the id plus the shortcut suffix, so a
        // duplicate or missing id fails here.
        return Ui.Run(() => All(window.Form).OfType<TextBox>().Single(box => box.AccessibleName == id + " kısayolu"));
    }

    // A key pressed in a shortcut box, as the box receives it.
    static string Bind(Window window, string id, Keys keys)
    {
        var box = ShortcutBox(window, id);
        // OnKeyDown is protected, so reflection calls it as if the key had arrived; the box text
        // afterwards is what was accepted, empty when refused or cleared.
        Ui.Run(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { new KeyEventArgs(keys) }));
        return Ui.Run(() => box.Text);
    }

    // A key-down reaching the form's ProcessCmdKey from the control that has focus; true when consumed.
    static bool Command(Window window, Keys keys, Control focused = null)
    {
        return Ui.Run(() =>
        {
            // 0x100 is the key-down message; wParam holds only the key code with modifiers masked
            // off, and the full keys value, modifiers included, is the second argument.
            var args = new object[] { Message.Create((focused ?? window.Form).Handle, 0x100, (IntPtr)(int)(keys & Keys.KeyCode), IntPtr.Zero), keys };
            return (bool)Window.Studio.GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window.Form, args);
        });
    }

    static Dictionary<string, int> Saved(Window window)
    {
        // Read as name to int: a binding's stored number is the bare key code, so Ctrl+R is saved
        // as (int)Keys.R with no modifier bits.
        return new JavaScriptSerializer().Deserialize<Dictionary<string, int>>(File.ReadAllText(Path.Combine(window.Root, "kisayollar.json")));
    }

    // The dot's colour where the card paint draws it: 13 px at x 5, centred, below the gloss.
    static int Dot(Label label)
    {
        return Ui.Run(() =>
        {
            using (var bitmap = new Bitmap(label.Width, label.Height))
            {
                label.DrawToBitmap(bitmap, new Rectangle(Point.Empty, label.Size));
                // Example: for a 40 px label the dot's top is (40 - 13) / 2 = 13, so y 22 is 9 px
                // into the dot, below its gloss, and x 11 is its centre at 5 + 6.
                return bitmap.GetPixel(11, (label.Height - 13) / 2 + 9).ToArgb();
            }
        });
    }

    static string Text(Window window, string field) { return Ui.Run(() => window.Field<Control>(field).Text); }

    [Fact]
    public void KaydetWritesTheKeyKaldirRemovesItOnlyAfterOkAndEnvIsReadAgain()
    {
        using (var window = new Window())
        {
            var env = Path.Combine(window.Root, ".env");
            Ui.Run(() => { window.Field<ComboBox>("key").Text = "PIXABAY_API_KEY"; window.Field<TextBox>("apiValue").Text = "pb-123"; });
            window.Press(2, "Kaydet");
            Ui.WaitFor(() => window.Field<Label>("status").Text == "PIXABAY_API_KEY kaydedildi.", "kaydedildi");
            // Kaydet writes KEY=value as its own line in .env, and the status names the key.
            Assert.Contains("PIXABAY_API_KEY=pb-123", File.ReadAllLines(env));

            window.Press(2, "Kaldır");
            // Kaldır asks first; the dialog's title is returned and Cancel is answered.
            Assert.Equal("Kaldır", Ui.Answer(DialogResult.Cancel, window.Form));
            // Only visible modal forms count, so a dialog that is closing does not hold the wait.
            Ui.WaitFor(() => !Application.OpenForms.Cast<Form>().Any(form => form.Modal && form.Visible), "kapanan soru");
            Assert.Contains("PIXABAY_API_KEY", ((System.Collections.IEnumerable)window.Engine("api/state")["keys"]).Cast<string>());
            // After Cancel the key must still be in the engine's key list and in the file.
            Assert.Contains("PIXABAY_API_KEY=pb-123", File.ReadAllLines(env));

            window.Press(2, "Kaldır");
            Ui.Answer(DialogResult.OK, window.Form);
            Ui.WaitFor(() => window.Field<Label>("status").Text == "PIXABAY_API_KEY kaldırıldı.", "kaldırıldı");
            Assert.DoesNotContain("PIXABAY_API_KEY", File.ReadAllText(env));

            // Cleared so the StartsWith below cannot match text left over from start-up.
            Ui.Run(() => window.Field<Label>("envText").Text = "");
            window.Press(2, ".env’yi Oku");
            Ui.WaitFor(() => Text(window, "envText").StartsWith(".env · Okundu · "), ".env okundu");
            // The stamp carries day, month and time but no year, so it parses into the current
            // year and must lie at most a minute before now, allowing 5 s of clock skew.
            var read = DateTime.ParseExact(Text(window, "envText").Substring(".env · Okundu · ".Length), "dd.MM HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.Now - read).TotalSeconds, -5, 60);
        }
    }

    [Fact]
    public void InvalidKeyNameIsRefusedWithTheEnginesText()
    {
        using (var window = new Window())
        {
            // The engine refuses an invalid key name with its own text, and no .env is created.
            Ui.Run(() => { window.Field<ComboBox>("key").Text = "1 KÖTÜ"; window.Field<TextBox>("apiValue").Text = "x"; });
            window.Press(2, "Kaydet");
            Ui.WaitFor(() => window.Field<Label>("status").Text == "Geçerli bir anahtar adı gir.", "reddedilen anahtar");
            Assert.False(File.Exists(Path.Combine(window.Root, ".env")));
        }
    }

    [Fact]
    public void ApiCheckFillsTheCardsAndTheDotFollowsTheStatusWord()
    {
        // The root starts with only OPENAI_API_KEY in .env, so OpenAI should read as fine and
        // ElevenLabs as missing its key.
        using (var window = new Window(root => File.WriteAllText(Path.Combine(root, ".env"), "OPENAI_API_KEY=sk-1\n")))
        {
            window.Tab(2);
            Label openAi = window.Field<Label>("openAiText"), eleven = window.Field<Label>("elevenText"), pixabay = window.Field<Label>("pixabayText");
            Assert.Equal("Pixabay\nKontrol edilmedi.", Ui.Run(() => pixabay.Text));
            // Before any check the Pixabay card reads unchecked and its dot is yellow.
            Assert.Equal(window.Field<Color>("StudioStatusYellow").ToArgb(), Dot(pixabay));
            window.Press(2, "API’leri Kontrol Et");
            // Pixabay's text changing marks the end of the check; its result itself is not
            // asserted.
            Ui.WaitFor(() => pixabay.Text != "Pixabay\nKontrol edilmedi.", "kontrol sonucu");
            Assert.Equal("OpenAI\nTamam. Anahtar kayıtlı.", Ui.Run(() => openAi.Text));
            Assert.Equal("ElevenLabs\nKapalı. ELEVENLABS_API_KEY yok.", Ui.Run(() => eleven.Text));
            Assert.Equal(window.Field<Color>("StudioStatusGreen").ToArgb(), Dot(openAi));
            Assert.Equal(window.Field<Color>("StudioStatusRed").ToArgb(), Dot(eleven));
        }
    }

    [Fact]
    public void VideoStyleIsLoadedOnceAndEzberleStoresQuotesBackslashesAndNewLines()
    {
        // engine-state.json carries a saved style, which must fill the box at start and leave it
        // enabled.
        using (var window = new Window(root => File.WriteAllText(Path.Combine(root, "engine-state.json"), "{\"videoStyle\":\"Sinematik gece\"}")))
        {
            var box = window.Field<TextBox>("videoStyleInput");
            Assert.True(Ui.Run(() => box.Enabled));
            Assert.Equal("Sinematik gece", Ui.Run(() => box.Text));

            // Quotes, backslashes, a CRLF and single quotes check that Ezberle stores the text
            // exactly, compared after a JSON round trip.
            var typed = "Renkli \"karikatür\"\r\nC:\\stil\\ ve 'tek'";
            Ui.Run(() => box.Text = typed);
            // The engine's style changes and a refresh is forced, yet the typed text must stay,
            // because the style is loaded only once.
            window.Engine("videostyle", new Dictionary<string, object> { { "text", "Motorun stili" } });
            window.Engine("api/env", new Dictionary<string, object> { { "key", "SONRAKI_OKUMA" }, { "value", "1" } });
            Ui.Run(() => Window.Studio.GetMethod("Refresh", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window.Form, null));
            // The new .env key showing in the combo box proves the refresh actually ran.
            Ui.WaitFor(() => window.Field<ComboBox>("key").Items.Contains("SONRAKI_OKUMA"), "sonraki okuma");
            Assert.Equal(typed, Ui.Run(() => box.Text));

            window.Press(2, "Ezberle");
            var state = Path.Combine(window.Root, "engine-state.json");
            Ui.WaitFor(() => (string)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(state))["videoStyle"] == typed, "ezberlenen stil");
        }
    }

    [Fact]
    public void CtrlLetterIsSavedToTheFileAndClicksItsButtonOnItsOwnTab()
    {
        using (var window = new Window())
        {
            // Binding Ctrl+R shows it as text, reports it saved and stores R's key code under the
            // button's id.
            Assert.Equal("Ctrl+R", Bind(window, "Ayarlar / .env’yi Oku", Keys.Control | Keys.R));
            Assert.Equal("Kısayol kaydedildi.", Text(window, "shortcutNotice"));
            Assert.Equal((int)Keys.R, Saved(window)["Ayarlar / .env’yi Oku"]);

            window.Tab(0);
            Ui.Run(() => window.Field<Label>("envText").Text = "");
            // From tab 0 the shortcut is consumed, moves to the button's own tab 2 and clicks it,
            // refilling envText.
            Assert.True(Command(window, Keys.Control | Keys.R));
            Assert.Equal(2, window.Field<int>("currentPage"));
            Ui.WaitFor(() => Text(window, "envText").StartsWith(".env · Okundu"), ".env okundu");
        }
    }

    [Fact]
    public void CtrlAAndTakenKeysAreRefusedAndBackspaceClears()
    {
        using (var window = new Window())
        {
            Bind(window, "Ayarlar / .env’yi Oku", Keys.Control | Keys.R);
            // Ctrl+R is already bound to another button, so this box stays empty with a notice.
            Assert.Equal("", Bind(window, "Önizle ve Yayınla / Hepsini Seç", Keys.Control | Keys.R));
            Assert.Equal("Ctrl+R başka bir düğmeye atanmış.", Text(window, "shortcutNotice"));
            // Ctrl+A is kept for select-all; neither refused key is written, leaving only the
            // first id in the file.
            Assert.Equal("", Bind(window, "Önizle ve Yayınla / Hepsini Seç", Keys.Control | Keys.A));
            Assert.Equal("Ctrl+A toplu seçim için ayrılmış.", Text(window, "shortcutNotice"));
            Assert.Equal(new[] { "Ayarlar / .env’yi Oku" }, Saved(window).Keys);

            // Backspace clears the binding, drops it from the file, and Ctrl+R is then no longer
            // consumed.
            Assert.Equal("", Bind(window, "Ayarlar / .env’yi Oku", Keys.Back));
            Assert.Empty(Saved(window));
            Assert.False(Command(window, Keys.Control | Keys.R));
        }
    }

    [Fact]
    public void BoundKeysNeedExactlyCtrlButDeleteWorksAloneExceptWhileTyping()
    {
        using (var window = new Window())
        {
            // Ctrl+7 binds through D7, while Delete binds with no Ctrl at all.
            Assert.Equal("Ctrl+7", Bind(window, "Sekme / Önizle ve Yayınla", Keys.Control | Keys.D7));
            Assert.Equal("Delete", Bind(window, "Ayarlar / .env’yi Oku", Keys.Delete));
            window.Tab(0);
            // A bare 7 or Ctrl+Shift+7 is not consumed and the tab stays 0; only exactly Ctrl
            // matches.
            Assert.False(Command(window, Keys.D7));
            Assert.False(Command(window, Keys.Control | Keys.Shift | Keys.D7));
            Assert.Equal(0, window.Field<int>("currentPage"));
            // The keypad 7 with Ctrl counts as the bound key and switches to tab 1.
            Assert.True(Command(window, Keys.Control | Keys.NumPad7));
            Assert.Equal(1, window.Field<int>("currentPage"));

            Ui.Run(() => window.Field<Label>("envText").Text = "");
            // Delete with apiValue focused is left to the box, but with details focused it runs
            // the bound .env read on tab 2.
            Assert.False(Command(window, Keys.Delete, window.Field<TextBox>("apiValue")));
            Assert.True(Command(window, Keys.Delete, window.Field<TextBox>("details")));
            Assert.Equal(2, window.Field<int>("currentPage"));
            Ui.WaitFor(() => Text(window, "envText").StartsWith(".env · Okundu"), ".env okundu");
        }
    }

    [Fact]
    public void OldShortcutIdsAreMovedAtStartAndABindingUnderTheNewIdWins()
    {
        // Bindings saved under old ids: API Ayarları / Kaydet, Sekme / API Ayarları and Üretim /
        // Ara get new ids, while Sekme / Ayarlar already exists and keeps its T over the moved S.
        var old = new Dictionary<string, Keys> { { "API Ayarları / Kaydet", Keys.K }, { "Sekme / API Ayarları", Keys.S }, { "Sekme / Ayarlar", Keys.T }, { "Üretim / Ara", Keys.E } };
        using (var window = new Window(root => File.WriteAllText(Path.Combine(root, "kisayollar.json"), new JavaScriptSerializer().Serialize(old))))
        {
            Assert.Equal("Ctrl+K", Ui.Run(() => ShortcutBox(window, "Ayarlar / Kaydet").Text));
            Assert.Equal("Ctrl+T", Ui.Run(() => ShortcutBox(window, "Sekme / Ayarlar").Text));
            Assert.Equal("Ctrl+E", Ui.Run(() => ShortcutBox(window, "Üretim / Ekle").Text));
            // Sorted ordinally, so the order compared does not depend on culture rules.
            var moved = Ui.Run(() => window.Field<Dictionary<string, Keys>>("shortcuts").Keys.OrderBy(id => id, StringComparer.Ordinal).ToArray());
            Assert.Equal(new[] { "Ayarlar / Kaydet", "Sekme / Ayarlar", "Üretim / Ekle" }, moved);
        }
    }
}
