/*
 * Builds and refreshes side panels of the Studio form: a channel card with a summary, three count
 * tiles, a trend strip with a small view-rate chart and a scrolling list of upload cards, plus
 * tabbed pages and a tag cloud with its toolbar. InstallYouTubePanel creates the card once and
 * stores its controls in fields, which UpdateYouTubePanel rewrites from the "youtubeOverview"
 * entry of a state dictionary. It skips the rewrite when the serialized overview has not changed.
 * ResizeYouTubeCards keeps cards matched to the list width, and LoadYouTubeThumbnail fills each
 * picture asynchronously. Page and SelectPage pair each page with a tab button, while
 * InstallTopicPanel builds the cloud whose tiles ArrangeClouds places.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

sealed partial class Studio : Form
   {
      /// <summary>
      /// Must run before UpdateYouTubePanel and ResizeYouTubeCards, which use the youtubeSummary,
      /// youtubeMetrics, youtubeUploads and youtubeTrend fields assigned here.
      /// </summary>
      void InstallYouTubePanel()
         {
            // Width and Height are only starting values; sizeCard below replaces them to fill the
            // navigation area.
            var card = new Panel{Width = 218, Height = 260, Margin = new Padding(0, 11, 0, 0), BackColor = Canvas, Padding = new Padding(2, 0, 2, 8)};
            var heading = new Label{Text = "YouTube kanalı", Dock = DockStyle.Top, Height = 35, ForeColor = Ink, Padding = new Padding(34, 0, 0, 0), TextAlign = ContentAlignment.MiddleLeft, Font = new Font("Segoe UI Semibold", 10)};
            heading.Paint += (sender, args) =>
            {
                // Centers the 14-pixel badge vertically: with a 35-pixel heading, y = (35-14)/2 =
                // 10 by integer division.
                int y = (heading.Height - 14) / 2;
                args.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using(GraphicsPath red = Rounded(new Rectangle(7, y, 19, 14), 5))
                using(SolidBrush redBrush = new SolidBrush(Color.FromArgb(255, 29, 66)))
                using(SolidBrush mark = new SolidBrush(Color.White))
                    {
                        args.Graphics.FillPath(redBrush, red);
                        // The triangle spans x 14 to 20 inside the badge, which runs from x 7 to
                        // 26, and its tip sits at mid-height, y+7.
                        args.Graphics.FillPolygon(mark, new[]{new Point(14, y+4), new Point(14, y+10), new Point(20, y+7)});
                    }
            };
            youtubeSummary = new Label{Dock = DockStyle.Top, Height = 44, ForeColor = Ink, UseMnemonic = false, Font = new Font("Segoe UI Semibold", 11), TextAlign = ContentAlignment.MiddleLeft, Text = "Bilgiler alınıyor…"};
            var metrics = new TableLayoutPanel{Dock = DockStyle.Top, ColumnCount = 3, RowCount = 1, Height = 40, Margin = Padding.Empty};
            metrics.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // UpdateYouTubePanel fills these tiles by index from three names, so this count must
            // match that list.
            youtubeMetrics = new Label[3];
            for(int i = 0; i < youtubeMetrics.Length; i++)
               {
                  // Each column gets 100/3 ≈ 33.3 percent, so the tiles share the width equally.
                  metrics.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f/youtubeMetrics.Length));
                  var metric = new Label{Dock = DockStyle.Fill, Margin = new Padding(0, 1, 2, 2), Padding = Padding.Empty, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Segoe UI Semibold", 9.5f), BackColor = Surface, ForeColor = Ink};
                  ClipRoundedCorners(metric, 12);
                  youtubeMetrics[i] = metric;
                  metrics.Controls.Add(metric, i, 0);
               }
            var uploadsHeading = new Label{Text = "Son 10 herkese açık video", Dock = DockStyle.Top, Height = 32, ForeColor = Ink, Font = new Font("Segoe UI Semibold", 10), TextAlign = ContentAlignment.MiddleLeft};
            youtubeUploads = new FlowLayoutPanel{Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, AccessibleName = uploadsHeading.Text};
            // The 34-pixel bottom padding keeps the text clear of the chart, which spans from
            // Height-32 up to Height-7.
            youtubeTrend = new YouTubeTrendLabel{Dock = DockStyle.Top, Height = 82, Padding = new Padding(7, 7, 7, 34), TextAlign = ContentAlignment.TopLeft, Font = new Font("Segoe UI Semibold", 9.5f), ForeColor = Ink, BackColor = Canvas, Text = "İzlenme eğilimi hesaplanıyor…"};
            ClipRoundedCorners(youtubeTrend, 18);
            youtubeTrend.Paint += (sender, args) =>
            {
                // A line needs two points, and the divisor Length-1 below would be zero with only
                // one rate.
                if(youtubeViewRates.Length < 2)
                    return;
                // Heights are scaled to the highest rate, floored at 1 so all-zero rates do not
                // divide by zero; rates {2, 8} rise 6.25 and 25 pixels above the baseline.
                double highestRate = Math.Max(1, youtubeViewRates.Max());
                float bottom = youtubeTrend.Height - 7;
                // Points are spread evenly between 8-pixel margins: a 216-pixel strip with 5 rates
                // steps 200/4 = 50, giving x = 8, 58, 108, 158, 208.
                PointF[] points = youtubeViewRates.Select((rate, index) => new PointF(8 + (float)(youtubeTrend.Width - 16) * index / (youtubeViewRates.Length - 1), bottom - (float)rate / (float)highestRate * 25)).ToArray();
                args.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // Dropping to the baseline at the last and first x closes the polygon, so the fill
                // covers the area under the line.
                PointF[] area = points.Concat(new[]{new PointF(points.Last().X, bottom), new PointF(points[0].X, bottom)}).ToArray();
                // The fill is the current ForeColor at alpha 40, so it follows the trend color set
                // in UpdateYouTubePanel.
                using(SolidBrush fill = new SolidBrush(Color.FromArgb(40, youtubeTrend.ForeColor)))
                using(Pen line = new Pen(youtubeTrend.ForeColor, 1.5f))
                {
                    args.Graphics.FillPolygon(fill, area);
                    args.Graphics.DrawLines(line, points);
                }
            };
            var listSurface = new Panel{Dock = DockStyle.Fill, BackColor = Canvas};
            var redScroll = new PreviewScrollLine(youtubeUploads){BackColor = Canvas};
            listSurface.Controls.Add(youtubeUploads);
            listSurface.Controls.Add(redScroll);
            // The list was added first, so BringToFront keeps the scroll line drawn over it.
            redScroll.BringToFront();
            // Pins the line to the right edge at full height; Math.Max keeps x at zero or above
            // when the surface is narrower than the line.
            listSurface.Resize += (sender, args) => redScroll.SetBounds(Math.Max(0, listSurface.ClientSize.Width - redScroll.Width), 0, redScroll.Width, listSurface.ClientSize.Height);
            youtubeUploads.Scroll += (sender, args) => redScroll.Invalidate();
            // Timer ticks also repaint it, so the line is redrawn even when the list moves without
            // raising Scroll.
            timer.Tick += (sender, args) => redScroll.Invalidate();
            // Docking runs from the last control added to the first, so the heading takes the top,
            // then trend, summary, tiles and list heading, and listSurface fills the rest.
            card.Controls.AddRange(new Control[]{listSurface, uploadsHeading, metrics, youtubeSummary, youtubeTrend, heading});
            navigation.Controls.Add(card);
            Action sizeCard = () =>
            {
                // With a 240-pixel client, horizontal padding of 20, client height 600 and Top
                // 300, the card becomes 220 by 292; Math.Max keeps both sizes positive.
                card.Width = Math.Max(1, navigation.ClientSize.Width - navigation.Padding.Horizontal);
                card.Height = Math.Max(1, navigation.ClientSize.Height - card.Top - 8);
            };
            youtubeUploads.SizeChanged += (sender, args) => ResizeYouTubeCards();
            navigation.SizeChanged += (sender, args) => sizeCard();
            // Sizing again on Shown uses the final layout of the navigation area.
            Shown += (sender, args) => sizeCard();
        }
      void UpdateYouTubePanel(Dictionary<string, object> state)
         {
            // Returns without change when the state has no dictionary under "youtubeOverview".
            if(!state.TryGetValue("youtubeOverview", out object raw) || !(raw is Dictionary<string, object> overview))
                return;
            string fingerprint = json.Serialize(overview);
            // Identical data skips the rebuild, so repeated calls do not dispose cards and
            // download thumbnails again.
            if(fingerprint == youtubeFingerprint)
                return;
            youtubeFingerprint = fingerprint;
            string channelState = Get(overview, "state"), channelName = Get(overview, "name");
            // A channel name wins; otherwise the state picks the message, and any state other than
            // the two named ones gets the failure text.
            youtubeSummary.Text = channelName.Length > 0 ? channelName : channelState == "disconnected" ? "Ayarlar’dan bağlan." : channelState == "loading" ? "Bilgiler alınıyor…" : "Kanal bilgisi alınamadı.";
            // Turkish grouping shows 1234567 as "1.234.567".
            CultureInfo culture = CultureInfo.GetCultureInfo("tr-TR");
            string[] names = new[]{"subscribers", "videos", "views"}, labels = new[]{"Abone", "Video", "İzleme"};
            for(int i = 0; i < names.Length; i++)
               {
                  ulong count;
                  // Missing, negative or non-numeric counts show a dash.
                  string display = ulong.TryParse(Get(overview, names[i]), out count) ? count.ToString("N0", culture) : "—";
                  youtubeMetrics[i].Text = display + " " + labels[i];
               }
            string rawTrend = Get(overview, "trend");
            // Colors are reset first; the "from-zero" branch changes only ForeColor, so it keeps
            // the neutral Surface background.
            youtubeTrend.ForeColor = Ink;
            youtubeTrend.BackColor = Surface;
            // Invariant parsing reads "12.5" with a dot on any machine; "from-zero" does not parse
            // and falls through to the next test.
            if(double.TryParse(rawTrend, NumberStyles.Float, CultureInfo.InvariantCulture, out double trend))
               {
                  // Only a magnitude under 5 counts as flat: 4.9 is flat, while 5 rises and -5
                  // falls.
                  bool flat = Math.Abs(trend) < 5;
                  string direction = flat ? "Yatay" : trend > 0 ? "Yükseliyor" : "Düşüyor";
                  youtubeTrend.ForeColor = flat ? CorelGold : trend > 0 ? Color.FromArgb(131, 226, 167) : Color.FromArgb(255, 154, 152);
                  youtubeTrend.BackColor = flat ? Surface : trend > 0 ? Color.FromArgb(20, 42, 39) : Color.FromArgb(49, 28, 33);
                  // The format rounds to a whole number with an explicit sign: 12.6 shows "+13%"
                  // and -7.4 shows "-7%".
                  youtubeTrend.Text = "İzlenme eğilimi · " + direction + " · " + trend.ToString("+0;-0;0", culture) + "%" + "\nGünlük ortalama · Son 5 / Önceki 5";
               }
            else if(rawTrend == "from-zero")
               {
                  youtubeTrend.ForeColor = Color.FromArgb(131, 226, 167);
                  youtubeTrend.Text = "İzlenme eğilimi · Yükseliyor" + "\nÖnceki 5 videonun ortalaması sıfır.";
               }
            else
               youtubeTrend.Text = "İzlenme eğilimi" + "\nKarşılaştırma için yeterli veri yok.";
            // Entries that are not dictionaries are dropped, both from the chart and from the card
            // list.
            Dictionary<string, object>[] uploads = ArrayOf(overview, "uploads").OfType<Dictionary<string, object>>().ToArray();
            DateTimeOffset utcNow = DateTimeOffset.UtcNow;
            // Uploads are read in reverse list order, so the chart runs left to right opposite to
            // the list's top-to-bottom order.
            youtubeViewRates = Enumerable.Reverse(uploads).Select(upload =>
            {
                DateTimeOffset publishedAt; ulong videoViews;
                // Rate is views per day since publishing, with days floored at 1: 300 views after
                // half a day gives 300, and after 6 days gives 50. Bad dates, future dates or bad
                // counts become NaN and are filtered, so the chart can have fewer points than
                // there are cards.
                return DateTimeOffset.TryParse(Get(upload, "publishedAt"), out publishedAt) && publishedAt < utcNow && ulong.TryParse(Get(upload, "views"), out videoViews) ? videoViews / Math.Max(1.0, (utcNow - publishedAt).TotalDays) : double.NaN;
            }).Where(rate => !double.IsNaN(rate)).ToArray();
            youtubeTrend.Invalidate();
            youtubeUploads.SuspendLayout();
            try
               {
                  // The controls are copied to an array first, because disposing a control removes
                  // it from the collection being walked.
                  foreach(Control item in youtubeUploads.Controls.Cast<Control>().ToArray())
                      item.Dispose();
                  // Leaves room for the vertical scroll bar plus 2 pixels, with a 110 floor: a
                  // 240-pixel list and a 17-pixel bar give 221.
                  int width = Math.Max(110, youtubeUploads.Width - SystemInformation.VerticalScrollBarWidth - 2);
                  foreach(Dictionary<string, object> upload in uploads)
                    {
                       // Equal minimum and maximum widths pin the card's width while AutoSize
                       // grows its height to fit its content.
                       var item = new FlowLayoutPanel{Width = width, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MinimumSize = new Size(width, 0), MaximumSize = new Size(width, 0), FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Surface, Padding = new Padding(6), Margin = new Padding(0, 0, 0, 7)};
                       // The thumbnail is 16:9 inside the 6-pixel padding: a 221-pixel card gives
                       // 209 by 117, since 209*9/16 truncates to 117.
                       var thumbnail = new PictureBox{Width = width-12, Height = (width-12)*9/16, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Canvas, Margin = Padding.Empty, AccessibleName = "Video küçük resmi"};
                       // The downloaded image is released when the card is disposed on the next
                       // rebuild.
                       thumbnail.Disposed += (sender, args) => { if(thumbnail.Image != null) thumbnail.Image.Dispose(); };
                       item.Controls.Add(thumbnail);
                       item.Controls.Add(new Label{Text = Get(upload, "title"), AutoSize = true, MaximumSize = new Size(width-12, 0), Margin = new Padding(0, 5, 0, 3), UseMnemonic = false, Font = new Font("Segoe UI", 10), ForeColor = Ink});
                       item.Controls.Add(new Label{AutoSize = true, Margin = Padding.Empty, ForeColor = CorelGold, Text = ulong.TryParse(Get(upload, "views"), out ulong viewCount) ? viewCount.ToString("N0", culture) + " izlenme" : "İzlenme bilgisi yok"});
                       ClipRoundedCorners(thumbnail, 12);
                       ClipRoundedCorners(item, 18);
                       youtubeUploads.Controls.Add(item);
                       // The download starts after the card is listed; the loader discards the
                       // image if the card is disposed by then.
                       LoadYouTubeThumbnail(thumbnail, Get(upload, "thumbnail"));
                    }
                  // Shown only when a channel name exists, so disconnected or loading states keep
                  // the list empty; the uploadsError flag picks the text.
                  if(uploads.Length == 0 && channelName.Length > 0)
                      youtubeUploads.Controls.Add(new Label{AutoSize = true, ForeColor = Ink, Text = Flag(overview, "uploadsError") ? "Liste alınamadı." : "Yükleme bulunamadı."});
                  // Each rebuild scrolls the list back to the top.
                  youtubeUploads.AutoScrollPosition = Point.Empty;
               }
            finally
               { youtubeUploads.ResumeLayout(); }
         }
      void ResizeYouTubeCards()
         {
            // Uses the same width formula as UpdateYouTubePanel; the two must stay in step. Only
            // FlowLayoutPanel children are cards, so the empty-list label is left alone.
            int width = Math.Max(110, youtubeUploads.Width - SystemInformation.VerticalScrollBarWidth - 2);
            youtubeUploads.SuspendLayout();
            try
               {
                  foreach(var item in youtubeUploads.Controls.OfType<FlowLayoutPanel>())
                    {
                       item.SuspendLayout();
                       // The limits are cleared and then set together to the new width, so a card
                       // can both widen and narrow.
                       item.MaximumSize = Size.Empty;
                       item.MinimumSize = item.MaximumSize = new Size(width, 0);
                       item.Width = width;
                       foreach(Control control in item.Controls)
                         {
                            // Pictures keep their 16:9 size, and labels wrap at the new width
                            // through their maximum width.
                            if(control is PictureBox)
                                control.Size = new Size(width - 12, (width - 12) * 9 / 16);
                            else
                                control.MaximumSize = new Size(width - 12, 0);
                         }
                       item.ResumeLayout();
                    }
               }
            finally
               { youtubeUploads.ResumeLayout(); }
         }
      /// <summary>
      /// Returns at once unless the URL starts with the expected thumbnail prefix, so empty and
      /// foreign URLs start no download.
      /// </summary>
      async static void LoadYouTubeThumbnail(PictureBox thumbnail, string url)
          {
             if(!url.StartsWith("https://i.ytimg.com/", StringComparison.OrdinalIgnoreCase))
                    return;
             // A failed download or unreadable image data leaves the picture box empty as well.
             try
               {
                using(WebClient client = new WebClient())
                  {
                    // Started from the UI thread, the await resumes there, so the picture box is
                    // set on its own thread.
                    byte[] bytes = await client.DownloadDataTaskAsync(new Uri(url));
                    using(MemoryStream stream = new MemoryStream(bytes))
                    using(Image loaded = Image.FromStream(stream))
                    {
                        // The image is copied, because GDI+ reads its stream for as long as it lives.
                        Image image = new Bitmap(loaded);
                        // A rebuild during the download may have disposed the card, so the copy is
                        // freed instead of assigned.
                        if(thumbnail.IsDisposed)
                           image.Dispose();
                        else
                           thumbnail.Image = image;
                    }
                }
               }
             catch(Exception)
               { }
          }
      Panel PreviewCard(string name, Control content)
         {
            StudioCard card = new StudioCard{Gradient = true, Dock = DockStyle.Fill, Margin = new Padding(6, 4, 6, 10), Padding = new Padding(10, 2, 10, 10)};
            Label heading = new Label{Text = name, Dock = DockStyle.Top, Height = 44, ForeColor = Ink, Padding = new Padding(4, 0, 0, 0), TextAlign = ContentAlignment.MiddleLeft, Font = new Font(Font.FontFamily, 13, FontStyle.Bold)};
            // The heading is added after the content, so it docks first and takes the top 44
            // pixels; the content gets what is left.
            card.Controls.Add(content);
            card.Controls.Add(heading);
            return card;
         }
      Panel Page(string name)
         {
            StudioCard card = new StudioCard{Dock = DockStyle.Fill, Padding = new Padding(12), BackColor = Canvas, ForeColor = Ink, Visible = false};
            // The index is taken before adding, so each button's click selects its own page, and
            // it also names the button's column in topMenu.
            int index = tabPages.Count;
            var button = new StudioButton(name, false) {MinimumSize = new Size(28, 15), IsTab = true, Anchor = AnchorStyles.Right};
            button.Click += (sender, args) => SelectPage(index);
            topMenu.Controls.Add(button, index, 0);
            pages.Controls.Add(card);
            tabPages.Add(card); tabButtons.Add(button);
            // The first page is shown at once; later pages start hidden.
            if(index == 0) SelectPage(0);
            return card;
         }
      void SelectPage(int index)
         {
            // Only the page at the given index is shown; an index outside the list hides them all.
            currentPage = index;
            for(int i = 0; i < tabPages.Count; i++)
               {
                  tabPages[i].Visible = i == index;
                  // Only buttons whose active state changed are repainted.
                  if(tabButtons[i].ActiveTab != (i == index)) { tabButtons[i].ActiveTab = i == index; tabButtons[i].Invalidate(); }
               }
            // Leaving page 1 pauses a loaded preview.
            if(index != 1 && player.Source != null) PausePreview();
         }
      void InstallTopicPanel(Panel production)
         {
            var panel = new StudioCard{Dock=DockStyle.Fill, Padding=new Padding(13), Gradient=true};
            ClipRoundedCorners(panel, 14);
            production.Controls.Add(panel);
            // Also assigns seriesSearch, seriesTiles and generate, which other members of the form
            // use.
            topicPanel = panel;
            var heading = new Label{Text="Kelime Bulutu", Font=new Font("Segoe UI", 16, FontStyle.Bold), ForeColor=Ink, BackColor=Color.Transparent, Dock=DockStyle.Top, Height=36};
            var addRow = new Panel{Dock=DockStyle.Top, Height=42, BackColor=Color.Transparent};
            var field = new SearchCapsule{Dock=DockStyle.Fill, Padding=new Padding(38, 10, 12, 6)};
            seriesSearch = new TextBox{Dock=DockStyle.Fill, BorderStyle=BorderStyle.None, MaxLength=100, BackColor=Color.FromArgb(24,27,34), ForeColor=Ink, Font=new Font("Segoe UI", 13)};
            field.Controls.Add(seriesSearch);
            field.Click += (sender, args) => seriesSearch.Focus();
            // Reading Handle here creates the text box handle if needed, so the message carrying
            // the prompt text has a window to go to.
            SendMessage(seriesSearch.Handle, 0x1501, new IntPtr(1), "Yeni etiket yaz…");
            seriesTiles = new CloudCanvas();
            var topicViewport = new VerticalViewport(seriesTiles){Dock=DockStyle.Fill, SkyBackground=true};
            ClipRoundedCorners(topicViewport, 22);
            var topicBoard = new Panel{Dock=DockStyle.Fill, BackColor=Color.Transparent, Padding=new Padding(0, 6, 0, 0)};
            topicBoard.Controls.Add(topicViewport);
            // Does nothing while job is non-empty; otherwise the trimmed series text wins, and the
            // search text is passed untrimmed only when that is empty.
            Func<Task> addTopic = async delegate
               {
                  string selected = series.Text.Trim();
                  if(job.Length>0)
                      return;
                  if(selected.Length > 0) {
                      await AddSeriesAsync(selected);
                      return;
                  }
                  await AddSeriesAsync(seriesSearch.Text);
               };
            seriesSearch.KeyDown += delegate(object sender, KeyEventArgs e)
               { if(e.KeyCode==Keys.Enter){ e.SuppressKeyPress=true; _=addTopic(); } };
            Button addButton = ActionButton(addRow,"Ekle",delegate{_=addTopic();});
            // The cast needs ActionButton to return a StudioButton and throws otherwise.
            addButton.Dock=DockStyle.Right; addButton.Width=45; addButton.AccessibleName="Etiket ekle"; ((StudioButton)addButton).IsAddTag=true;
            addRow.Controls.Add(field);
            // Index 0 puts the field at the front of the z-order, so it docks last and fills the
            // space beside the right-docked button.
            addRow.Controls.SetChildIndex(field,0);
            var emptyTopicHint = new Label{Text="Başlamak için bir etiket ekle", Dock=DockStyle.Fill, Font=new Font("Segoe UI Semibold", 11), ForeColor=Ink, BackColor=Color.Transparent, TextAlign=ContentAlignment.MiddleCenter};
            topicViewport.Controls.Add(emptyTopicHint); emptyTopicHint.BringToFront();
            // The hint stands over the cloud only while it has no tags.
            seriesTiles.Layout += delegate { emptyTopicHint.Visible = seriesTiles.Controls.Count == 0; };
            seriesTiles.Layout += delegate(object sender, LayoutEventArgs e)
               { if(e.AffectedProperty=="Bounds") ArrangeClouds(); };
            topicViewport.SizeChanged += delegate(object sender, EventArgs e)
               { ArrangeClouds(); };
            // A 65 ms tick with a phase cycling through 120 steps repeats the wobble every 7.8
            // seconds.
            var breeze = new System.Windows.Forms.Timer{Interval=65};
            int wobblePhase = 0;
            breeze.Tick += delegate
               {
                  // Once the tiles are detached, ticks do nothing.
                  if(seriesTiles.Parent==null) return;
                  int top=topicViewport.VerticalScroll.Value;
                  int bottom=top+Math.Max(1, topicViewport.ClientSize.Height);
                  wobblePhase=(wobblePhase+1)%120;
                  foreach(StudioButton tag in seriesTiles.Controls.OfType<StudioButton>())
                     if(tag.Bottom>=top && tag.Top<=bottom) { tag.WobblePhase=wobblePhase; tag.Invalidate(); }
               };
            // Arranging again through BeginInvoke runs after already queued messages, once sizes
            // have settled.
            Shown += delegate{ ArrangeClouds(); breeze.Start(); BeginInvoke(new Action(ArrangeClouds)); };
            FormClosed += delegate{ breeze.Stop(); breeze.Dispose(); };
            var tools = Bar(46); tools.Dock=DockStyle.Bottom; tools.BackColor=Color.Transparent; tools.Padding=new Padding(2,8,2,3);
            tools.Paint += delegate(object sender, PaintEventArgs e)
               {
                  // The underline ends at the last plan button; with no plan buttons, nothing is
                  // drawn.
                  StudioButton period=planButtons.Count==0?null:planButtons[planButtons.Count-1].Value;
                  if(period==null) return;
                  // With Right 300, right padding 2 and no scroll, right is 302 and the 1-pixel
                  // line is 300 pixels wide, 2 pixels above the bottom.
                  int right=period.Right+tools.Padding.Right-tools.HorizontalScroll.Value;
                  using(var underline=new SolidBrush(Color.FromArgb(70,CorelGold)))
                     e.Graphics.FillRectangle(underline, tools.Padding.Left, tools.ClientSize.Height-2, Math.Max(0,right-tools.Padding.Left), 1);
               };
            ActionButton(tools,"Hepsini Seç",delegate{foreach(string item in series.Items) selectedSeries.Add(item);RenderSeries();});
            ActionButton(tools,"Seçimi Kaldır",delegate{selectedSeries.Clear();RenderSeries();});
            ActionButton(tools,"Sil",async delegate{
                   // The selection is copied before any removal runs; an empty selection only
                   // warns.
                   string[] selected=selectedSeries.ToArray(); if(selected.Length==0){ShowWarning("Silinecek etiketleri işaretleyin."); return;}
                   await RunTasks(selected,async delegate(string item){await RemoveSeriesAsync(item);});
                });
            var sep=new Panel{Width=1,Height=24,BackColor=CorelTile,Margin=new Padding(14,1,14,0)}; tools.Controls.Add(sep);
            AddPlanButtons(tools);
            // Period styling is applied after AddPlanButtons has created the buttons.
            foreach(var button in planButtons) { button.Value.Margin=new Padding(0,1,0,1); button.Value.MinimumSize=new Size(52,23); button.Value.IsPeriod=true; }
            generate=AddPlanProduce(tools,true);
            generate.MinimumSize=new Size(98,32); generate.Margin=new Padding(24,0,2,1);
            // Each resize relays out the toolbar against its last control.
            tools.SizeChanged += delegate{ if(tools.Controls.Count>0) tools.PerformLayout(tools.Controls[tools.Controls.Count-1],"Bounds"); };
            panel.Controls.Add(topicBoard);
            panel.Controls.Add(tools);
            panel.Controls.Add(addRow);
            // Added last, the heading docks first at the top, then addRow; tools docks at the
            // bottom and topicBoard fills the middle.
            panel.Controls.Add(heading);
            FitToolbar(tools,null);
            RenderSeries();
            // Selecting page 0 again makes the first page visible after this panel is built.
            SelectPage(0);
         }
      void ArrangeClouds()
         {
            if(seriesTiles==null || seriesTiles.Parent==null) return;
            // Tiles flow in rows inside an 8-pixel inset, 10 pixels apart across and 8 pixels
            // between rows.
            int limit=Math.Max(1,seriesTiles.Parent.ClientSize.Width), inset=8, left=inset, top=inset, rowHeight=0, bottom=0;
            seriesTiles.SuspendLayout();
            try
               {
                  seriesTiles.Width=limit;
                  foreach(StudioButton tile in seriesTiles.Controls.OfType<StudioButton>())
                  {
                     // Width is capped so a wide tile still fits in one row; a tile at a row's
                     // start never wraps, so no empty rows appear.
                     tile.Width=Math.Min(Math.Max(1,limit-inset*2), tile.GetPreferredSize(Size.Empty).Width);
                     // With limit 300, tiles of 120 and 150 fit at x 8 and 138, leaving left at
                     // 298; a third tile of 60 ends at 358, past 292, so it wraps to a new row at
                     // x 8.
                     if(left>inset && left+tile.Width>limit-inset)
                        {
                           left=inset; top+=rowHeight+inset; rowHeight=0;
                        }
                     // A location saved under the tile's text replaces the computed spot; its x is
                     // clamped to fit, its y is kept.
                     Point saved; if(!cloudLocations.TryGetValue(tile.Text,out saved)) saved=new Point(left,top);
                     // The flow advances for every tile, so a tile with a saved spot still takes
                     // its room in the computed rows.
                     tile.Location=new Point(Math.Max(0,Math.Min(limit-tile.Width,saved.X)),saved.Y); bottom=Math.Max(bottom,tile.Bottom); left+=tile.Width+10; rowHeight=Math.Max(rowHeight,tile.Height);
                  }
                  // The canvas is at least as tall as the viewport, and taller when tiles reach
                  // lower, so the viewport can scroll to them.
                  seriesTiles.Height=Math.Max(seriesTiles.Parent.ClientSize.Height,bottom+inset);
               }
            finally
               { seriesTiles.ResumeLayout(); }
         }
      }
