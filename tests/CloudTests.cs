using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class CloudTests
{
    [Fact]
    public void TagsAddedWithEnterOrEkleBecomeTilesAndSelectedOnesAreRemovedWithSil()
    {
        using (var window = new Window())
        {
            var search = window.Field<TextBox>("seriesSearch");
            Ui.Run(() => { search.Text = "Uzay"; Enter(search); });
            Ui.WaitFor(() => Tiles(window).Length == 1, "Enter ile eklenen kutucuk");
            Ui.Run(() => search.Text = "Deniz");
            window.Press(0, "Ekle");
            Ui.WaitFor(() => Tiles(window).Length == 2, "Ekle ile eklenen kutucuk");
            Assert.Equal(new[] { "Uzay", "Deniz" }, Topics(window));
            Assert.Equal(new[] { "Uzay", "Deniz" }, Ui.Run(() => Tiles(window).Select(tile => tile.Text).ToArray()));
            Assert.Equal("", Ui.Run(() => search.Text));

            Ui.Run(() => Tiles(window).Single(tile => tile.Text == "Uzay").PerformClick());
            window.Press(0, "Sil");
            Ui.WaitFor(() => Tiles(window).Length == 1, "silinen kutucuk");
            Assert.Equal(new[] { "Deniz" }, Topics(window));
            Assert.Empty(window.Field<HashSet<string>>("selectedSeries"));
        }
    }

    [Fact]
    public void AnEmptyTagIsRefusedWithTheEnginesMessageAndNothingIsAddedWhileAJobRuns()
    {
        using (var window = new Window())
        {
            var search = window.Field<TextBox>("seriesSearch");
            Ui.Run(() => { search.Text = "   "; Enter(search); });
            Ui.WaitFor(() => window.Status == "Etiket boş olamaz.", "boş etiket uyarısı");

            // The poll resets the job from the engine, so it is set and both ways of adding are
            // tried in one turn of the UI thread.
            var add = window.Button(0, "Ekle");
            Ui.Run(() =>
            {
                window.SetField("job", "campaign");
                search.Text = "Uzay";
                Enter(search);
                add.PerformClick();
            });
            Assert.Equal("Uzay", Ui.Run(() => search.Text));
            Assert.Empty(Topics(window));
            Assert.Empty(Tiles(window));
        }
    }

    [Fact]
    public void TileClicksToggleTheSelectionAndSilWithNothingSelectedOnlyWarns()
    {
        using (var window = new Window())
        {
            AddTags(window, "Uzay", "Deniz");
            var selected = window.Field<HashSet<string>>("selectedSeries");
            Ui.Run(() => Tiles(window)[0].PerformClick());
            Assert.Equal(new[] { "Uzay" }, Ui.Run(() => selected.ToArray()));
            Assert.True(Active(Tiles(window)[0]));
            Ui.Run(() => Tiles(window)[0].PerformClick());
            Assert.Empty(selected);
            Assert.False(Active(Tiles(window)[0]));

            window.Press(0, "Hepsini Seç");
            Ui.WaitFor(() => selected.Count == 2, "hepsi seçili");
            Assert.True(Tiles(window).All(Active));
            window.Press(0, "Seçimi Kaldır");
            Ui.WaitFor(() => selected.Count == 0, "seçim kaldırıldı");
            Assert.DoesNotContain(Tiles(window), Active);

            window.Press(0, "Sil");
            Assert.Equal(Ui.Run(() => window.Form.Text), Ui.Answer(DialogResult.OK, window.Form));
            Assert.Equal(new[] { "Uzay", "Deniz" }, Topics(window));
            Assert.Equal(2, Tiles(window).Length);
        }
    }

    [Fact]
    public void DraggingATilePushesTheOneItLandsOnOrDropsTheMoveWhenThatOneHasNoRoom()
    {
        using (var window = new Window())
        {
            AddTags(window, "Alfa", "Beta", "Gama", "Dere");
            var tiles = Tiles(window);
            Button a = tiles[0], b = tiles[1], c = tiles[2], d = tiles[3];
            var spot = Ui.Run(() => b.Location);
            window.Call("MoveCloud", a, spot);
            Ui.Run(() =>
            {
                Assert.Equal(spot, a.Location);
                Assert.NotEqual(spot, b.Location);
                Assert.False(a.Bounds.IntersectsWith(b.Bounds));
                Assert.False(b.Bounds.IntersectsWith(c.Bounds) || b.Bounds.IntersectsWith(d.Bounds));
            });

            // B in the top left corner with C right of A's landing spot and D below it: B has
            // nowhere to go, so neither A nor B moves.
            var width = Ui.Run(() => a.Width);
            window.Call("SetCloudLocation", a, new Point(width + 40, 100));
            window.Call("SetCloudLocation", b, new Point(0, 0));
            window.Call("SetCloudLocation", c, new Point(width + 4, 0));
            window.Call("SetCloudLocation", d, new Point(0, 46));
            var before = Ui.Run(() => new[] { a, b, c, d }.Select(tile => tile.Location).ToArray());
            window.Call("MoveCloud", a, new Point(0, 0));
            Assert.Equal(before, Ui.Run(() => new[] { a, b, c, d }.Select(tile => tile.Location).ToArray()));
        }
    }

    [Fact]
    public void UretMakesTheSelectedTagsPlanWithProgressInTheStatusBarAndListsTheVideo()
    {
        using (var window = new Window())
        {
            AddTags(window, "Uzay", "Deniz");
            Ui.Run(() => Tiles(window)[1].PerformClick());
            window.Press(0, "7 Gün");
            window.Press(0, "Üret");
            var status = window.Field<Label>("status");
            Ui.WaitFor(() => status.Text.StartsWith("Kalan ") && Progress(status).HasValue, "ilerleme");
            var row = Items(window).Single();
            Assert.Equal(new[] { "Deniz", "7" }, new[] { (string)row["topic"], (string)row["productionPlan"] });

            Ui.WaitFor(() => status.Text == "Üretim tamamlandı: 1 video hazır.", "üretim bitti", 60);
            Assert.Null(Ui.Run(() => Progress(status)));
            Ui.WaitFor(() => window.Videos.Items.Count == 1 && window.Videos.Items[0].Text == "Deniz · Bölüm 1", "önizlemedeki video");
            Assert.Equal(1, window.Field<int>("currentPage"));
        }
    }

    [Fact]
    public void PlanButtonsToggleAndFilterTheListAndWithoutPlanOrSelectionUretMakesAThirtyDayPlanOfEveryTag()
    {
        // Finished rows of each plan, written before the engine starts (no clips to render or read).
        var rows = string.Join(",", new[] { "All", "7", "30" }.Select((plan, i) => "{\"id\":\"v" + (i + 1) + "\",\"title\":\"Eski " + plan + "\",\"topic\":\"Uzay\",\"duration\":\"0:02\",\"revision\":1,\"productionPlan\":\"" + plan + "\"}"));
        using (var window = new Window(root => File.WriteAllText(Path.Combine(root, "engine-state.json"), "{\"topics\":[\"Uzay\",\"Deniz\"],\"seq\":3,\"videos\":[" + rows + "]}")))
        {
            var plans = new[] { "1 Gün", "7 Gün", "30 Gün" }.Select(caption => window.Button(0, caption)).ToArray();
            Func<bool[]> active = () => plans.Select(Active).ToArray();
            Func<string[]> listed = () => { window.Call("RefreshState"); return Ui.Run(() => window.Videos.Items.Cast<ListViewItem>().Select(entry => entry.Text).ToArray()); };
            Assert.Equal(new[] { "Eski 30", "Eski 7", "Eski All" }, listed());
            window.Press(0, "1 Gün");
            Ui.WaitFor(() => window.Field<int>("planDays") == 1, "1 günlük plan");
            Assert.Equal(new[] { true, false, false }, active());
            Assert.Empty(listed());
            window.Press(0, "7 Gün");
            Ui.WaitFor(() => window.Field<int>("planDays") == 7, "7 günlük plan");
            Assert.Equal(new[] { false, true, false }, active());
            Assert.Equal(new[] { "Eski 7" }, listed());
            window.Press(0, "7 Gün");
            Ui.WaitFor(() => window.Field<int>("planDays") == 0, "plan kaldırıldı");
            Assert.Equal(new[] { false, false, false }, active());

            window.Press(0, "Üret");
            Ui.WaitFor(() => window.Status.StartsWith("Kalan "), "ilerleme");
            Assert.Equal(new[] { "Uzay:30", "Deniz:30" }, Items(window).Skip(3).Select(row => row["topic"] + ":" + row["productionPlan"]));
        }
    }

    static void Enter(TextBox box)
    {
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
    }

    static void AddTags(Window window, params string[] names)
    {
        foreach (var name in names) window.Engine("api/topics/add", new Dictionary<string, object> { { "name", name } });
        Ui.WaitFor(() => Tiles(window).Length == names.Length, "kutucuklar");
    }

    static Button[] Tiles(Window window)
    {
        return Ui.Run(() => window.Field<Panel>("seriesTiles").Controls.OfType<Button>().ToArray());
    }

    static bool Active(Button button)
    {
        return Ui.Run(() => (bool)button.GetType().GetProperty("ActiveTab").GetValue(button));
    }

    static int? Progress(Label status)
    {
        return (int?)status.GetType().GetProperty("Progress").GetValue(status);
    }

    static List<Dictionary<string, object>> Items(Window window)
    {
        return ((IEnumerable)window.Engine("api/state")["items"]).Cast<Dictionary<string, object>>().ToList();
    }

    static string[] Topics(Window window)
    {
        return ((IEnumerable)window.Engine("api/state")["topics"]).Cast<string>().ToArray();
    }
}
