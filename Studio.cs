/*
 * Builds the main borderless studio window: a draggable gradient header, a navigation sidebar,
 * pages for production, preview-and-publish and settings, a footer and a status line. Nearly all
 * behaviour is wired as delegates inside the constructor, so the form's fields (the checked-id
 * list, the media player, the two timers, the shared updating flag) are the state those delegates
 * read and write. On the preview page a checkable video list drives the details text, the embedded
 * player and the action bar, while a 250 ms clock polls the player to move the seek bar, time
 * label and icons. When the form is shown it loads settings and then refreshes; ticks of the 1600
 * ms timer repeat the refresh and fetch thumbnails; closing stops both timers, the player and the
 * backend.
 */
using System;using System.IO;using System.Drawing;using System.Drawing.Drawing2D;using System.Linq;using System.Threading.Tasks;using System.Windows.Forms;using System.Windows.Forms.Integration;using System.Collections.Generic;using System.Web.Script.Serialization;
sealed partial class Studio:Form{
string root=StudioProfile.Root;
JavaScriptSerializer json=new JavaScriptSerializer{MaxJsonLength=29360128};
/// <summary>
/// Holds the ids of checked preview items in the order they were checked. The ItemCheck handler
/// removes an id before adding it again, so no id appears twice.
/// </summary>
object pipeLock=new object();List<string>selection=new List<string>();
Panel pages=new Panel{Dock=DockStyle.Fill};
double[]youtubeViewRates=new double[0];
TableLayoutPanel topMenu=new TableLayoutPanel{Dock=DockStyle.Right,Width=340,ColumnCount=3,RowCount=1,BackColor=HeaderRed};
FlowLayoutPanel navigation=new FlowLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(9,0,9,0),FlowDirection=FlowDirection.TopDown,WrapContents=false,BackColor=Canvas};
List<Panel>tabPages=new List<Panel>();List<StudioButton>tabButtons=new List<StudioButton>();
ListBox episodes=new ListBox{Dock=DockStyle.Fill};
Label previewCount=new Label{Dock=DockStyle.Bottom,Height=25,ForeColor=Ink,Text="Toplam 0",TextAlign=ContentAlignment.MiddleLeft,Padding=new Padding(4,0,0,0)};
/// <summary>
/// Static, so every Studio instance reads and fills the same thumbnail cache.
/// </summary>
static Dictionary<string,byte[]>videoThumbnails=new Dictionary<string,byte[]>();
PreviewList videos=new PreviewList{Dock=DockStyle.Fill,CheckBoxes=true,MultiSelect=true,HideSelection=false,View=View.Details,HeaderStyle=ColumnHeaderStyle.None,ShowItemToolTips=true,FullRowSelect=false};
SingleLineStatus status=new SingleLineStatus{Dock=DockStyle.Bottom,Height=48,Padding=new Padding(10),AutoEllipsis=true};
List<KeyValuePair<int,StudioButton>>planButtons=new List<KeyValuePair<int,StudioButton>>();
List<StudioButton>planProduceButtons=new List<StudioButton>();Label date=new Label{Dock=DockStyle.Top,Height=33,Padding=new Padding(6)},progressText=new Label{Dock=DockStyle.Top,Height=44,Padding=new Padding(6,3,0,0),AutoEllipsis=true},flowText=new Label{Dock=DockStyle.Top,Height=28,Padding=new Padding(6,3,0,0),AutoEllipsis=true};ProgressBar progressBar=new ProgressBar{Dock=DockStyle.Top,Height=16,Maximum=100};Label envText=new Label{Dock=DockStyle.Top,Height=32,Padding=new Padding(8,5,0,0)},openAiText=new Label{Dock=DockStyle.Top,Height=32,Padding=new Padding(8,5,0,0)},elevenText=new Label{Dock=DockStyle.Top,Height=32,Padding=new Padding(8,5,0,0)},pixabayText=new Label{Dock=DockStyle.Top,Height=32,Padding=new Padding(8,5,0,0)};TextBox notes=new TextBox{Multiline=true,Dock=DockStyle.Fill,ReadOnly=true,ScrollBars=ScrollBars.None},details=new TextBox{Multiline=true,Dock=DockStyle.Fill,ReadOnly=true,ScrollBars=ScrollBars.None};
ComboBox key=new ComboBox{Width=225},series=new ComboBox{Width=240,MaxLength=100,AccessibleName="Konu adı"};Dictionary<string,Point>cloudLocations=new Dictionary<string,Point>();HashSet<string>selectedSeries=new HashSet<string>();Dictionary<string,Button>shortcutButtons=new Dictionary<string,Button>();Dictionary<string,Keys>shortcuts=new Dictionary<string,Keys>();TextBox apiValue=new TextBox{Width=280,UseSystemPasswordChar=true,BackColor=Surface,ForeColor=Ink};
Label channel=new Label{Dock=DockStyle.Top,Height=44,Padding=new Padding(8)};
/// <summary>
/// With Manual loading, the player starts only when Play is called. With Close on unload, the media
/// is released when the hosted element unloads.
/// </summary>
System.Windows.Controls.MediaElement player=new System.Windows.Controls.MediaElement{LoadedBehavior=System.Windows.Controls.MediaState.Manual,UnloadedBehavior=System.Windows.Controls.MediaState.Close,Stretch=System.Windows.Media.Stretch.Uniform};
System.Windows.Forms.Timer timer=new System.Windows.Forms.Timer{Interval=1600};string fingerprint="",displayed="",job="",lastStatus="";
Studio(){
// The form has no system border, so the header built below supplies dragging, minimize and close.
Text="Obronix Creative Studio";Icon=StudioIcon;StartPosition=FormStartPosition.CenterScreen;FormBorderStyle=FormBorderStyle.None;Size=new Size(1300,830);MinimumSize=new Size(830,560);Font=new Font("Segoe UI",10);BackColor=Canvas;ForeColor=Ink;
// Docked children are laid out from the last added to the first. The fill panel is therefore added
// before the bottom status line and takes only the space the status line leaves.
Panel content=new Panel{Dock=DockStyle.Fill,BackColor=Canvas};content.Controls.Add(pages);content.Controls.Add(status);Controls.Add(content);
// The sidebar is kept at a quarter of the client width. With no border the client is as wide as
// the form, so at the 1300-pixel start width it is 325 pixels.
var sidebar=new Panel{Dock=DockStyle.Left,Width=ClientSize.Width/4,BackColor=Canvas};ClientSizeChanged+=delegate{sidebar.Width=ClientSize.Width/4;};sidebar.Controls.Add(navigation);Controls.Add(sidebar);
var head=new GradientSurface(Color.FromArgb(77,21,40),Color.FromArgb(32,18,27),true){Dock=DockStyle.Top,Height=46,Padding=new Padding(14,0,12,0),BackColor=HeaderRed};
var brand=new Label{Dock=DockStyle.Fill,Padding=new Padding(35,0,10,0),Text=Text,ForeColor=Ink,AutoEllipsis=true,UseMnemonic=false,TextAlign=ContentAlignment.MiddleLeft,Font=new Font("Segoe UI",12,FontStyle.Bold)};
// Draws the form icon 24 pixels square at x 8, centred vertically. The label's 35-pixel left
// padding keeps its text clear of the icon.
brand.Paint+=delegate(object sender,PaintEventArgs args){var icon=Icon;if(icon==null)return;using(var image=icon.ToBitmap())args.Graphics.DrawImage(image,8,(brand.Height-24)/2,24,24);};
// Transparent backgrounds let the header gradient show through behind the brand text and the menu.
topMenu.BackColor=Color.Transparent;brand.BackColor=Color.Transparent;
// The first column takes all remaining width, and the two auto-size columns shrink to fit their
// content.
topMenu.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
topMenu.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
topMenu.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
topMenu.RowStyles.Add(new RowStyle(SizeType.Percent,100));
var windows=new FlowLayoutPanel{Dock=DockStyle.Right,Width=70,FlowDirection=FlowDirection.LeftToRight,WrapContents=false,Padding=new Padding(3,7,0,0),BackColor=Color.Transparent};var windowTips=new ToolTip();
FormClosed+=delegate{windowTips.RemoveAll();};
var windowMinimize=new WindowControl(false);windowMinimize.Click+=delegate{WindowState=FormWindowState.Minimized;};var windowClose=new WindowControl(true);windowClose.Click+=delegate{Close();};windowTips.SetToolTip(windowMinimize,"Küçült");windowTips.SetToolTip(windowClose,"Kapat");windows.Controls.AddRange(new Control[]{windowMinimize,windowClose});
// The header, the brand label and the menu all act as the title bar, because together they cover
// the whole header strip.
foreach(var control in new Control[]{head,brand,topMenu}){
control.MouseDown+=delegate(object sender,MouseEventArgs args){
// The drag starts only on a single left press while the window is not maximized. A second press of
// a double click is ignored, which leaves it free to raise DoubleClick.
if(args.Button!=MouseButtons.Left||args.Clicks!=1||WindowState==FormWindowState.Maximized)return;
// Releasing the mouse capture and posting a non-client press on the caption lets Windows run its
// own window-move loop for this borderless form.
ReleaseCapture();SendMessage(Handle,0xA1,(IntPtr)2,null);};
control.DoubleClick+=delegate{ToggleWindowSize();};}
// The header is added after the content and the sidebar, so it is docked before them and spans the
// full width above both.
head.Controls.Add(brand);head.Controls.Add(topMenu);head.Controls.Add(windows);Controls.Add(head);
// The footer is added last, so it is docked first and runs the full width beneath the sidebar and
// the content.
var footer=new GradientSurface(Color.FromArgb(32,18,27),Color.FromArgb(77,21,40),true){Dock=DockStyle.Bottom,Height=30,BackColor=HeaderRed};footer.Controls.Add(new Label{Dock=DockStyle.Fill,BackColor=Color.Transparent,ForeColor=Ink,Font=new Font("Segoe UI",9,FontStyle.Bold|FontStyle.Italic),TextAlign=ContentAlignment.MiddleCenter,UseMnemonic=false,Text="Copyrigt© Deniz Arslan tarafından tüm telif hakları saklanmaktadır!"});Controls.Add(footer);
var work=Page("Üretim");var previewPage=Page("Önizle ve Yayınla");
// The three columns hold the generated list, the player and the transcript at 31, 31 and 38
// percent of the row.
var previewRow=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=3,RowCount=1,BackColor=Canvas};previewRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,31));previewRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,31));previewRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,38));
episodes.BackColor=notes.BackColor=videos.BackColor=details.BackColor=Surface;episodes.ForeColor=notes.ForeColor=videos.ForeColor=details.ForeColor=Ink;
videos.BorderStyle=details.BorderStyle=BorderStyle.None;
videos.Columns.Add("Başlık");
videos.Resize+=delegate{UpdateTitleColumnWidth();};
// Each call builds a fresh square 32-bit image list at the current size, and both the large and
// small views share that one list.
int iconSize=48;Action applyIconSize=delegate{videos.LargeImageList=new ImageList{ImageSize=new Size(iconSize,iconSize),ColorDepth=ColorDepth.Depth32Bit};videos.SmallImageList=videos.LargeImageList;};
applyIconSize();
// The list's select-all and clear hooks toggle check boxes rather than the row selection.
videos.SelectAll=delegate(){SetPreviewChecks(true);};
videos.ClearSelection=delegate(){SetPreviewChecks(false);};
videos.ZoomIcons=delegate(int wheel){ZoomPreviewIcons(wheel);};
// Disposes whichever image list is attached when the form closes.
FormClosed+=delegate{videos.LargeImageList.Dispose();};
Panel previewStage=new Panel{Dock=DockStyle.Fill,BackColor=Color.FromArgb(16,19,27)};
// The WPF media element sits inside an ElementHost so it can live in this WinForms panel. The host
// starts hidden.
var host=new ElementHost();host.Child=player;host.BackColor=Color.Black;host.Visible=false;
videoHost=host;
previewStage.Resize+=delegate{host.Invalidate(true);};
// Play, sound and fullscreen get 16 percent each; the time label in column 2 gets 52.
previewStage.Controls.Add(host);var playback=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=4,RowCount=1,BackColor=CorelCanvas,Margin=Padding.Empty,GrowStyle=TableLayoutPanelGrowStyle.FixedSize};for(int column=0;column<4;column++)playback.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,column==2?52:16));playback.RowStyles.Add(new RowStyle(SizeType.Percent,100));var controlsRow=new Panel{Dock=DockStyle.Bottom,Height=52,Padding=new Padding(4,0,4,3),BackColor=CorelCanvas};var playerPanel=new Panel{Dock=DockStyle.Fill,BackColor=Surface};playerPanel.Controls.Add(previewStage);playerPanel.Controls.Add(controlsRow);
TrackBar seek=new TrackBar{Dock=DockStyle.Top,AutoSize=false,Height=23,TickStyle=TickStyle.None,Maximum=1000,AccessibleName="Video konumu",BackColor=CorelCanvas};controlsRow.Controls.Add(playback);controlsRow.Controls.Add(seek);
// Maps the 0 to 1000 track value onto the media length. For example, value 250 on an 80-second
// video seeks to 20,000 ms. Nothing happens until the duration is known.
seek.Scroll+=delegate{if(player.NaturalDuration.HasTimeSpan)player.Position=TimeSpan.FromMilliseconds(Math.Min(seek.Maximum,seek.Value)*player.NaturalDuration.TimeSpan.TotalMilliseconds/seek.Maximum);};
var videoTime=new Label{Text="0:00 / 0:00",Dock=DockStyle.Fill,Margin=Padding.Empty,TextAlign=ContentAlignment.MiddleCenter,ForeColor=Ink,Font=new Font("Segoe UI",8.5f)};
var playerClock=new System.Windows.Forms.Timer{Interval=250};
// While updating is set, the bar is moved and the time is shown; other handlers check that flag,
// so nothing else reacts meanwhile. At 30 s of a 120 s video the bar reads 250. When playback
// reaches the end, the player is stopped, which returns it to the start. After 260 ms the bar is
// reset and play resumes, so the preview loops.
playerClock.Tick+=async delegate{if(updating||seekBar==null||timeLabel==null||!player.NaturalDuration.HasTimeSpan)return;var duration=player.NaturalDuration.TimeSpan;updating=true;seekBar.Value=duration.TotalMilliseconds<=0?0:(int)Math.Min(seekBar.Maximum,player.Position.TotalMilliseconds*seekBar.Maximum/duration.TotalMilliseconds);timeLabel.Text=FormatPlayerTime(player.Position)+" / "+FormatPlayerTime(duration);updating=false;if(previewPlaying&&player.Position>=duration){player.Stop();playerClock.Stop();previewPlaying=false;await Task.Delay(260);updating=true;seekBar.Value=0;player.Play();previewPlaying=true;playerClock.Start();updating=false;}};
// The mute state is reapplied on every tick, so a toggle takes effect within a quarter second.
playerClock.Tick+=delegate{player.IsMuted=previewMuted;};
// On close, playback stops and the source is cleared so the media file is released; the
// sound-effect and silence players are stopped too.
Shown+=delegate{ShowRedPreviewLine(false);};FormClosed+=delegate{playerClock.Stop();player.Stop();player.Source=null;StopSoundEffect();StopSilenceAudio();};
var left=new Panel{Dock=DockStyle.Fill};var tools=Bar(38);
var list=(StudioButton)ActionButton(tools,"Liste",delegate(){videos.View=View.Details;});var grid=(StudioButton)ActionButton(tools,"Simge",delegate(){videos.View=View.LargeIcon;});
list.ViewModeIcon=1;grid.ViewModeIcon=2;
list.MinimumSize=grid.MinimumSize=new Size(34,26);list.AutoSize=grid.AutoSize=false;list.Size=grid.Size=new Size(34,26);
var viewTips=new ToolTip();viewTips.SetToolTip(list,"Liste görünümü");viewTips.SetToolTip(grid,"Simge görünümü");
FormClosed+=delegate{if(viewTips!=null){viewTips.Dispose();viewTips=null;}};
var listSurface=new Panel{Dock=DockStyle.Fill,BackColor=Surface};
// A 6-pixel red line is laid over the bottom edge of the list.
var redScroll=new PreviewScrollLine(videos);
listSurface.Controls.Add(videos);listSurface.Controls.Add(redScroll);redScroll.BringToFront();
// On every resize, the title column is refitted and the line is moved back to the bottom and
// raised, so the list cannot cover it.
listSurface.Resize+=delegate{UpdateTitleColumnWidth();redScroll.SetBounds(0,listSurface.Height-6,listSurface.Width,6);redScroll.BringToFront();};
// The line is raised again on each clock tick, in case the list redraws over it.
playerClock.Tick+=delegate{redScroll.BringToFront();};
left.Controls.Add(listSurface);left.Controls.Add(previewCount);left.Controls.Add(tools);FitToolbar(tools,null);
previewRow.Controls.Add(PreviewCard("Oluşturulanlar",left),0,0);
previewRow.Controls.Add(PreviewCard("Video Önizleme",playerPanel),1,0);
var transcriptText=new Label{AutoSize=true,BackColor=Color.Transparent,ForeColor=Ink,Padding=new Padding(4)};var transcript=new VerticalViewport(transcriptText){Dock=DockStyle.Fill,BackColor=Surface};
// Wrapping follows the viewport width less 22 pixels for the scroll bar, but never drops below 160
// pixels.
transcript.Resize+=delegate{transcriptText.MaximumSize=new Size(Math.Max(160,transcript.Width-22),0);};
// The details box feeds its text into the wrapping transcript label, so the card shows whatever
// ShowDetails writes there.
details.TextChanged+=delegate{transcriptText.Text=details.Text;};
previewRow.Controls.Add(PreviewCard("Video metni",transcript),2,0);var actions=Bar(82);actions.Dock=DockStyle.Fill;actions.Margin=Padding.Empty;actions.BackColor=Color.FromArgb(24,27,34);
actions.Padding=new Padding(8,8,8,5);videoTime.Resize+=delegate{videoTime.Invalidate();};FormClosed+=delegate{if(playerClock!=null)playerClock.Stop();if(player!=null){player.Stop();player.Source=null;}};
var playerTips=new ToolTip();FormClosed+=delegate{playerTips.RemoveAll();};
// Builds each player icon with a margin, a tooltip and a click that is ignored when no action was
// given.
Func<string,PlayerGlyph,Action,PlayerIcon>createPlayerIcon=delegate(string tip,PlayerGlyph glyph,Action click){var icon=new PlayerIcon(tip,glyph,true);icon.Margin=new Padding(3,8,3,8);icon.Click+=delegate{if(click!=null)click();};playerTips.SetToolTip(icon,tip);return icon;};
// A single icon plays or pauses: it pauses when the preview is playing and otherwise loads and
// starts the selected video.
PlayerIcon playToggle=createPlayerIcon("Oynat",PlayerGlyph.Play,delegate(){if(previewPlaying)PausePreview();else LoadVideo(true);});
PlayerIcon pause=createPlayerIcon("Duraklat",PlayerGlyph.Pause,PausePreview);
PlayerIcon restart=createPlayerIcon("Başa dön",PlayerGlyph.Restart,delegate(){player.Position=TimeSpan.Zero;});
var playerMenu=new ContextMenuStrip();playerMenu.Items.Add("Duraklat",null,delegate(object sender,EventArgs args){PausePreview();});
playerMenu.Items.Add("Başa dön",null,delegate(object sender,EventArgs args){player.Position=TimeSpan.Zero;});
previewStage.ContextMenuStrip=playback.ContextMenuStrip=playerMenu;
FormClosed+=delegate{previewStage.ContextMenuStrip=playback.ContextMenuStrip=null;if(playerMenu!=null)playerMenu.Dispose();};
player.MediaEnded+=delegate{PausePreview();};
// Pause is enabled only while playing. Restart is enabled while playing or once the media length
// is known.
playerClock.Tick+=delegate{if(updating)return;var playing=previewPlaying;playerMenu.Items[0].Enabled=playing;playerMenu.Items[1].Enabled=playing||player.NaturalDuration.HasTimeSpan;};
var sound=createPlayerIcon("Ses",PlayerGlyph.Sound,delegate(){previewMuted=!previewMuted;});
playback.Controls.Add(videoTime,2,0);
var fullscreen=createPlayerIcon("Tam ekran",PlayerGlyph.Fullscreen,delegate(){ToggleFullscreen(playerPanel);});
// Play, sound and fullscreen share the row with the time; pause and restart stay hidden beside it, reachable by shortcut and the context menu.
foreach(var icon in new[]{playToggle,sound,fullscreen}){icon.Margin=Padding.Empty;icon.Dock=DockStyle.Fill;}playback.Controls.Add(playToggle,0,0);playback.Controls.Add(sound,1,0);playback.Controls.Add(fullscreen,3,0);pause.Visible=restart.Visible=false;controlsRow.Controls.AddRange(new Control[]{pause,restart});
// The seek bar and time label are stored before the clock starts, because the first tick handler
// returns early while either is null.
seekBar=seek;timeLabel=videoTime;playerClock.Tick+=delegate{playToggle.Playing=previewPlaying;sound.Muted=previewMuted;playToggle.Invalidate();sound.Invalidate();};playerClock.Start();
ActionButton(actions,"CapCut dosyaları",OpenAssets);
ActionButton(actions,"CapCut MP4 yükle",async delegate(){try{if(!File.Exists(Path.Combine(Setting(StudioSettings.Ffmpeg),"file-manager-tool.exe")))throw new InvalidOperationException("CapCut MP4 yükleme bileşeni bulunamadı.");if(String.IsNullOrWhiteSpace(StudioMedia.token))throw new InvalidOperationException("Sosyal medya bağlantısı artık kişisel CapCut kimliği kullanmadan çalışır. CapCut API temel bilgileriyle bağlanıp aynı laptop CapCut'iyle eşleştirdikten sonra kullanın.");SetStudioStatus("CapCut MP4 yükleme özelliği geçici olarak kapatıldı.");}catch(Exception error){SetStudioStatus("CapCut MP4 yüklenemedi. "+Problem(error));}});
// The selected item's id is passed only when exactly one row is selected; otherwise the command
// gets an empty id.
ActionButton(actions,"Yeniden Oluştur",async delegate(){try{await StartCommand("prepare",videos.SelectedIndices.Count==1?((Item)videos.SelectedItems[0].Tag).Id:"","Yeniden oluşturuluyor");}catch(Exception error){SetStudioStatus("Yeniden oluşturulamadı. "+Problem(error)+" İnternet bağlantısı ve API kotanı kontrol et.");}});
ActionButton(actions,"YouTube Studio",OpenStudio);
ActionButton(actions,"Hepsini Seç",delegate(){SetPreviewChecks(true);});
ActionButton(actions,"Seçimi Kaldır",delegate(){SetPreviewChecks(false);});
ActionButton(actions,"Sil",async delegate(){await Delete();});
// Publishing needs a connected account, exactly one selected row, and an item that is not a draft.
// When more than one item is checked, a confirmation first makes clear that only the highlighted
// item goes out. The title comes from the stored metadata and falls back to the item's own title
// when missing or blank. A 1280 by 720 cover image is drawn and uploaded with the item's text for
// the platform.
publish=ActionButton(actions,"Yayınla",async delegate(){try{if(!StudioMedia.connected())throw new InvalidOperationException("YouTube bağlantısı yapılmadan yayınlanamaz. Ayarlar sekmesindeki YouTube bağlan düğmesiyle Google hesabını bağla.");if(videos.SelectedIndices.Count!=1)throw new InvalidOperationException("YouTube’da yayınlamak için önce tek bir video seçili olmalı. Birden fazla seçili video yayına gönderilmeyecek.");var item=(Item)videos.SelectedItems[0].Tag;if(item.IsDraft)throw new InvalidOperationException("Seçili başlık şu anda oluşturuluyor veya yeniden oluşturuluyor. Çalışma bitince seçip tekrar Yayınla’ya tıkla.");if(selection.Count>1&&MessageBox.Show("Şu anda "+selection.Count+" video seçili. İsteğine uygun olarak sadece vurgulu/önizlenen "+item.Number+". video yayına gönderilecek. Devam etmek istiyor musun?","YouTube",MessageBoxButtons.OKCancel,MessageBoxIcon.Question)!=DialogResult.OK)return;string title="";if(!metadataValues.TryGetValue(item.Id,out title)||String.IsNullOrWhiteSpace(title))title=item.Title;var image=new Bitmap(1280,720);using(var canvas=Graphics.FromImage(image))StudioPreviewDrawer.Draw(canvas,item.Width,item.Height,title,item.Id,1280,720);var uploaded=StudioMedia.publish(item.Id,"youtube",StudioMedia.text(item.Id,"youtube"),image,"en");SetStudioStatus("YouTube’a yayına gönderildi. "+uploaded.Url+" Görsel sonuçları $0.053, ses sonuçları $0.28 Google kredisi tüketir.");}catch(Exception error){SetStudioStatus("YouTube yüklenemedi. "+Problem(error));}});
foreach(Button button in actions.Controls.OfType<Button>())button.MinimumSize=new Size(72,30);
// Publish gets a larger minimum than the 72 by 30 given to the other buttons.
publish.MinimumSize=new Size(98,32);
var actionsCard=new StudioCard{Dock=DockStyle.Fill,Gradient=true,Padding=new Padding(1),Margin=new Padding(6,0,6,2)};actionsCard.Controls.Add(actions);
var previewLayout=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=1,RowCount=2,BackColor=Canvas};
previewLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
previewLayout.RowStyles.Add(new RowStyle(SizeType.Percent,100));
// A fixed 82-pixel row matches the height the action bar was built with.
var actionsRow=new RowStyle(SizeType.Absolute,82);previewLayout.RowStyles.Add(actionsRow);
previewLayout.Controls.Add(previewRow,0,0);previewLayout.Controls.Add(actionsCard,0,1);previewPage.Controls.Add(previewLayout);
// Index 0 puts the stage at the front of the z-order, so it is docked last and fills the space
// above the controls row.
playerPanel.Controls.SetChildIndex(previewStage,0);
// If there is more space than the bar's minimum width, the anchor is saved in Tag and cleared, and
// the bar is centred. For example, 1000 pixels of space and an 800 minimum put it at Left 100.
// Otherwise the saved anchor is restored and the bar is widened to the space.
FitToolbar(actions,delegate(int space){
if(actions.MinimumSize.Width>0&&space>actions.MinimumSize.Width){
if(actions.Anchor!=AnchorStyles.None){actions.Tag=actions.Anchor;actions.Anchor=AnchorStyles.None;}
actions.Left=Math.Max(0,(space-actions.MinimumSize.Width)/2);return;}
if(actions.Tag is AnchorStyles&&actions.Anchor==AnchorStyles.None)actions.Anchor=(AnchorStyles)actions.Tag;
if(space>actions.Width)actions.Width=space;});
// Ignored while updating, so changes made in code do not reload the details or the player.
EventHandler refreshDetails=delegate(object sender,EventArgs args){if(updating)return;ShowDetails(SelectedVideo(),details);LoadVideo(false);};
videos.SelectedIndexChanged+=refreshDetails;
ItemCheckEventHandler checkItem=delegate(object sender,ItemCheckEventArgs args){
// The check box state is mirrored into the selection list, then the list is repainted and the
// button states are refreshed.
if(updating)return;var item=(Item)videos.Items[args.Index].Tag;selection.Remove(item.Id);if(args.NewValue==CheckState.Checked)selection.Add(item.Id);videos.Invalidate();Buttons();};
videos.ItemCheck+=checkItem;
Point mouseStart=Point.Empty;
videos.MouseDown+=delegate(object sender,MouseEventArgs args){mouseStart=args.Location;};
// A left press and release less than 4 pixels apart on both axes counts as a click and selects the
// row under the pointer. A press at (10,10) released at (13,12) selects; one released at (14,10)
// does not.
videos.MouseUp+=delegate(object sender,MouseEventArgs args){if(args.Button!=MouseButtons.Left||Math.Abs(args.X-mouseStart.X)>=4||Math.Abs(args.Y-mouseStart.Y)>=4)return;var hit=videos.GetItemAt(args.X,args.Y);if(hit!=null)hit.Selected=true;};
// A playback failure only writes a message to the status line.
EventHandler<System.Windows.ExceptionRoutedEventArgs> mediaFailed=delegate(object sender,System.Windows.ExceptionRoutedEventArgs args){status.Text="Video oynatılamadı. CapCut dosyaları düğmesiyle video klasörünü açabilirsin.";};
player.MediaFailed+=mediaFailed;
var settings=Page("Ayarlar");
var settingsTop=new TableLayoutPanel{Dock=DockStyle.Top,ColumnCount=2,RowCount=1,Height=260};settingsTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));settingsTop.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));settingsTop.RowStyles.Add(new RowStyle(SizeType.Percent,100));
var apiCard=new StudioCard{Dock=DockStyle.Fill,Gradient=true,Padding=new Padding(12,8,12,9),Margin=new Padding(0,0,5,0)};settingsTop.Controls.Add(apiCard,0,0);
settings.Controls.Add(settingsTop);
// The combo lists the setting names that can be edited, and the value box masks what is typed.
var apiBody=Bar(85);key.Items.AddRange(new object[]{"OPENAI_API_KEY","OPENAI_MODEL","PIXABAY_API_KEY","PEXELS_API_KEY","GEMINI_API_KEY","ELEVENLABS_API_KEY","ELEVENLABS_VOICE_ID","FFMPEG","FFPROBE"});key.Text="OPENAI_API_KEY";apiBody.Controls.Add(key);apiBody.Controls.Add(apiValue);
ActionButton(apiBody,"Kaydet",async delegate(){await Save(key.Text,apiValue.Text);});
// Removing a setting means saving an empty value, after a confirmation.
ActionButton(apiBody,"Kaldır",async delegate(){if(MessageBox.Show("Seçili API ayarı kaldırılsın mı?","Kaldır",MessageBoxButtons.OKCancel,MessageBoxIcon.Question)!=DialogResult.OK)return;await Save(key.Text,"");});
ActionButton(apiBody,".env’yi Oku",async delegate(){await Load();});
// The display is refreshed only when the check reports success.
ActionButton(apiBody,"API’leri Kontrol Et",async delegate(){if(await Check())await Refresh();});
var connectionBar=Bar(46);ActionButton(connectionBar,"Google ile Oturum Aç",async delegate(){await Login("google");await Load();});
ActionButton(connectionBar,"Google Cloud Ayarları",delegate(){Open("https://console.cloud.google.com/apis/credentials");});
// Local connection data, the platform key and the trend state are cleared only after a
// confirmation and a successful logout command.
ActionButton(connectionBar,"Bağlantıyı Kaldır",async delegate(){if(MessageBox.Show("CapCut dosya bağlantısı silinsin mi?","Bağlantıyı Kaldır",MessageBoxButtons.OKCancel,MessageBoxIcon.Question)!=DialogResult.OK)return;if(await Command("logout",new string[0])){StudioMedia.clear();ClearPlatformKey();await Load();ResetYouTubeTrend();}});
var apiStatuses=new TableLayoutPanel{Dock=DockStyle.Top,ColumnCount=4,RowCount=1,Height=58};
apiStatuses.RowStyles.Add(new RowStyle(SizeType.Percent,100));
var apiLabels=new Label[]{openAiText,elevenText,pixabayText,channel};
// Each status label gets its own card in a 25 percent column of the four-column row.
for(int statusIndex=0;statusIndex<apiLabels.Length;statusIndex++){
var label=apiLabels[statusIndex];
apiStatuses.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25));
var card=new StudioCard{Dock=DockStyle.Fill,Gradient=true,Margin=new Padding(0,3,6,4),Padding=new Padding(2)};
label.Dock=DockStyle.Fill;label.BackColor=Color.Transparent;label.AutoSize=false;label.AutoEllipsis=false;label.UseMnemonic=false;
card.Controls.Add(label);apiStatuses.Controls.Add(card,statusIndex,0);
label.Font=new Font("Segoe UI",8.5f);label.Padding=new Padding(19,0,2,0);label.TextAlign=ContentAlignment.MiddleLeft;
label.Paint+=delegate(object sender,PaintEventArgs args){
// Only the text after the first line break is tested. IndexOf gives -1 when there is no break, so
// adding one starts at 0 and the whole text is used. For example, "Name\nTamam. hazır" is tested
// as "Tamam. hazır".
string text=(label.Text??"").Substring((label.Text??"").IndexOf('\n')+1).TrimStart();
// The dot colour depends on an ordinal prefix of the status line under the card's name: "Tamam."
// is green, "Kapalı." is red, and anything else, including empty text, is yellow.
Color dot=text.StartsWith("Tamam.",StringComparison.Ordinal)?StudioStatusGreen:text.StartsWith("Kapalı.",StringComparison.Ordinal)?StudioStatusRed:StudioStatusYellow;
// A 13-pixel dot is drawn 5 pixels from the left and centred vertically; the label's 19-pixel left
// padding keeps text clear of it.
args.Graphics.SmoothingMode=SmoothingMode.AntiAlias;int diameter=13,dotLeft=5,dotTop=(label.Height-diameter)/2;
using(var fill=new SolidBrush(dot))args.Graphics.FillEllipse(fill,dotLeft,dotTop,diameter,diameter);
// A small translucent white ellipse near the top left of the dot gives it a highlight.
using(var gloss=new SolidBrush(Color.FromArgb(150,255,255,255)))args.Graphics.FillEllipse(gloss,dotLeft+3,dotTop+2,5,4);
using(var ridge=new Pen(Color.FromArgb(90,0,0,0),1))args.Graphics.DrawEllipse(ridge,dotLeft,dotTop,diameter,diameter);
};
}
envText.Height=25;envText.Padding=new Padding(6,0,0,0);envText.TextAlign=ContentAlignment.MiddleLeft;
key.Width=174;apiValue.Width=186;apiValue.BackColor=CorelCanvas;apiValue.ForeColor=Ink;
foreach(Button buttonItem in apiBody.Controls.OfType<Button>().Concat(connectionBar.Controls.OfType<Button>()))buttonItem.MinimumSize=new Size(60,27);
apiCard.Controls.Add(connectionBar);
apiCard.Controls.Add(apiStatuses);
apiCard.Controls.Add(envText);
apiCard.Controls.Add(apiBody);
apiCard.Controls.Add(new Label{Text="API ayarları",Dock=DockStyle.Top,Height=32,ForeColor=Ink,Font=new Font("Segoe UI",14,FontStyle.Bold),TextAlign=ContentAlignment.MiddleCenter});
// Flow panels get the surface colour and every other child goes transparent; the bars are made
// transparent again just below.
foreach(Control c in apiCard.Controls)c.BackColor=c is FlowLayoutPanel?Surface:Color.Transparent;
apiBody.BackColor=Color.Transparent;
foreach(StudioButton b in apiBody.Controls.OfType<StudioButton>())b.UseParentBackground=true;
FitToolbar(apiBody,null);
connectionBar.BackColor=Color.Transparent;
foreach(StudioButton b in connectionBar.Controls.OfType<StudioButton>())b.UseParentBackground=true;
FitToolbar(connectionBar,null);
// The top row's height is the sum of all the card's children plus the card's padding and margin,
// and never less than 260 pixels.
Action sizeApiCard=delegate(){int height=apiCard.Padding.Vertical+apiCard.Margin.Vertical;foreach(Control control in apiCard.Controls)height+=control.Height;settingsTop.Height=Math.Max(260,height);};
// The guard stops a resize caused here from running this again. Each column is reset to an equal
// integer share: 4 columns give 25, and 3 would give 33.
var fittingStatusCards=false;Action fitStatusCards=delegate(){
if(fittingStatusCards||apiStatuses.ColumnStyles.Count==0)return;fittingStatusCards=true;
foreach(ColumnStyle column in apiStatuses.ColumnStyles)column.Width=100/apiStatuses.ColumnStyles.Count;
fittingStatusCards=false;};
apiStatuses.SizeChanged+=delegate(object sender,EventArgs args){fitStatusCards();};
// A text change repaints the label, so its dot colour follows the new status.
foreach(Label statusChanged in apiLabels)statusChanged.TextChanged+=delegate(object sender,EventArgs args){((Control)sender).Invalidate();};
apiBody.SizeChanged+=delegate(object sender,EventArgs args){sizeApiCard();};
connectionBar.SizeChanged+=delegate(object sender,EventArgs args){sizeApiCard();};
// Long status text makes the status row grow to the tallest wrapped text, and the card with it.
foreach(Label statusText in apiLabels)statusText.TextChanged+=delegate{apiStatuses.Height=Math.Max(58,apiLabels.Max(label=>TextRenderer.MeasureText(label.Text,label.Font,new Size(Math.Max(1,label.Width-label.Padding.Horizontal),0),TextFormatFlags.WordBreak).Height+label.Padding.Vertical+13));sizeApiCard();};
fitStatusCards();
InstallYouTubePanel();
InstallTopicPanel(work);
InstallSupportCard(settingsTop,sizeApiCard);
InstallVideoStyle(settings);
InstallShortcuts(settings);
// Settings are loaded before the first refresh, because the refresh runs only after the load
// completes.
Shown+=async delegate{await Load();await Refresh();};
// A tick is skipped while another update is running or after the form is disposed.
timer.Tick+=async delegate{if(updating||IsDisposed)return;await Refresh();};
// Each tick reads at most one missing thumbnail while the icon view shows, so they come in without an action.
timer.Tick+=async delegate{await LoadThumbnail();};
// The timer is stopped before the backend, so no later tick refreshes against a stopped backend.
FormClosed+=delegate{timer.Stop();StopBackend();};
}
}
