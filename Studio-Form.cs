/*
 * Drives a local node worker over its standard input and output, where each request is one JSON
 * line and each reply is one JSON line, and turns its state into the video list, the status texts,
 * the player and a scene photo dialog. StartBackend must run before any Call, and StopBackend ends
 * the worker. RefreshState pulls api/state, rebuilds the list, and then updates buttons, details,
 * the player and the indicators, and starts one thumbnail extraction. Shared fields tie the parts
 * together: planDays filters the list and steers the produce buttons, selection, job and
 * actionBusy gate the actions, and videoThumbnails caches PNG bytes under id:revision keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

internal sealed partial class Studio : Form {  

 /// <summary>
 /// Adds the 1-, 7- and 30-day toggles; choice is the day count each click handler compares and
 /// stores.
 /// </summary>
 void AddPlanButtons(Control bar){
  foreach(int days in new[]{1,7,30}){int choice=days;var button=ActionButton(bar,days+" Gün",()=>{
   // Clicking the active toggle clears the plan: with planDays 7, clicking 7 gives 0, and clicking
   // 30 gives 30.
   planDays=planDays==choice?0:choice;
   // Only the button whose key equals the new planDays is drawn as the active tab, so with 0 none
   // is.
   foreach(var entry in planButtons){entry.Value.ActiveTab=entry.Key==planDays;entry.Value.Invalidate();}
   // Produce buttons redraw with PlanReady true only while a plan is chosen.
   foreach(var produce in planProduceButtons){produce.PlanReady=planDays!=0;produce.Invalidate();}
  });planButtons.Add(new KeyValuePair<int,StudioButton>(choice,(StudioButton)button));}
 }
 /// <summary>
 /// Without preview and with no plan, the click runs the plain generate action; otherwise it
 /// generates a campaign of planDays days, or 30 when no plan is chosen, so preview with planDays 0
 /// means 30 days.
 /// </summary>
 Button AddPlanProduce(Control bar,bool openPreview){
  var button=(StudioButton)ActionButton(bar,"Üret",async()=>{if(!openPreview&&planDays==0)await Act("generate");else await GenerateCampaign(planDays>0?planDays:30,openPreview);});
  // Registering the button lets the plan toggles update its PlanReady state.
  button.IsPlanProduce=true;planProduceButtons.Add(button);return button;
 }

 /// <summary>
 /// Hours appear only from one hour up: 65 seconds gives "1:05", and 3909 seconds gives "1:05:09".
 /// </summary>
 static string FormatPlayerTime(TimeSpan time){return time.TotalHours>=1?time.ToString(@"h\:mm\:ss"):time.ToString(@"m\:ss");}
 /// <summary>
 /// Moves the player panel into a borderless modal form that covers the screen, then puts it back.
 /// </summary>
 void ToggleFullscreen(Panel playerPanel){
  var currentForm=playerPanel.FindForm();
  // While fullscreen, the panel's form is the borderless dialog, so a second toggle only closes it
  // and the finally below restores the panel.
  if(!ReferenceEquals(currentForm,this)){
   currentForm.Close();
   return;
  }
  // With no source loaded there is nothing to show fullscreen.
  if(player.Source==null){return;}
  // The parent and z-order index are saved so the panel returns to the same docking order.
  var parent=playerPanel.Parent;int index=parent.Controls.GetChildIndex(playerPanel);
  // KeyPreview lets the form see Escape even when a child control inside the panel has focus.
  using(var fullscreen=new Form(){FormBorderStyle=FormBorderStyle.None,StartPosition=FormStartPosition.Manual,Bounds=Screen.FromControl(this).Bounds,BackColor=Canvas,ShowInTaskbar=false,KeyPreview=true}){
   fullscreen.KeyDown+=(s,e)=>{if(e.KeyCode==Keys.Escape)fullscreen.Close();};fullscreen.Controls.Add(playerPanel);
   // ShowDialog blocks until Escape or a second toggle closes the form; the finally puts the panel
   // back before using disposes the form, so the panel is not disposed with it.
   try{fullscreen.ShowDialog(this);}finally{parent.Controls.Add(playerPanel);parent.Controls.SetChildIndex(playerPanel,index);}
  }
 }

 /// <summary>
 /// Missing keys and null values give ""; other values go through Convert.ToString, so a boolean
 /// true reads as "True".
 /// </summary>
 static string Get(Dictionary<string,object> row,string name){object value;return row.TryGetValue(name,out value)&&value!=null?Convert.ToString(value):"";}
 /// <summary>
 /// Flag matches only the exact text "True".
 /// </summary>
 static bool Flag(Dictionary<string,object> row,string name){return Get(row,name)=="True";}
 /// <summary>
 /// A row counts as ready as soon as duration holds any text, even "0".
 /// </summary>
 static bool Ready(Dictionary<string,object> row){return Get(row,"duration").Length>0;}
 /// <summary>
 /// Any IEnumerable value is accepted, so a string value would yield its characters; other values
 /// give an empty sequence.
 /// </summary>
 static IEnumerable<object> ArrayOf(Dictionary<string,object> row,string name){object value;return row.TryGetValue(name,out value)&&value is IEnumerable?((IEnumerable)value).Cast<object>():Enumerable.Empty<object>();}
 /// <summary>
 /// Creates the data folder and requires the bundled node runtime, telling the user to extract the
 /// whole ZIP into one folder when it is missing.
 /// </summary>
 void StartBackend(){Directory.CreateDirectory(root);var node=Path.Combine(InstallRoot,"runtime","node","node.exe");if(!File.Exists(node)){throw new IOException("ZIP dosyasının tamamını aynı klasöre ayıkla.");}
 // Runs engine.mjs if present, else server.mjs, with the data folder as working directory and
 // environment value. Putting the bundled ffmpeg folder first on PATH makes the worker find it
 // before others. Stderr lines go to Masaustu.log, and write errors are ignored. Stdout is left
 // for Call to read line by line.
 var worker=Path.Combine(InstallRoot,File.Exists(Path.Combine(InstallRoot,"engine.mjs"))?"engine.mjs":"server.mjs");var startInfo=new ProcessStartInfo(node,"\""+worker+"\" --desktop"){WorkingDirectory=root,UseShellExecute=false,CreateNoWindow=true,RedirectStandardInput=true,RedirectStandardOutput=true,RedirectStandardError=true,StandardOutputEncoding=Encoding.UTF8,StandardErrorEncoding=Encoding.UTF8};startInfo.EnvironmentVariables["OBRONIX_STUDIO_DATA_DIR"]=root;startInfo.EnvironmentVariables["PATH"]=Path.Combine(InstallRoot,"runtime","ffmpeg")+";"+startInfo.EnvironmentVariables["PATH"];backend=new Process(){StartInfo=startInfo};backend.ErrorDataReceived+=(s,e)=>{if(e.Data!=null){try{File.AppendAllText(Path.Combine(root,"Masaustu.log"),e.Data+Environment.NewLine);}catch(IOException){}}};backend.Start();backend.BeginErrorReadLine();}
 /// <summary>
 /// Closing stdin gives the worker end of input; if it has not exited within 1500 ms, it is killed.
 /// </summary>
 void StopBackend(){if(backend!=null&&!backend.HasExited){backend.StandardInput.Close();if(!backend.WaitForExit(1500)){backend.Kill();}}}
 /// <summary>
 /// Runs on the thread pool, and pipeLock keeps one write-then-read pair on the shared pipe at a
 /// time, since a reply is simply the next line. Each request gets the next id, for example 1, and
 /// a reply must carry the same id. A null line means the worker closed its output. A code of 400
 /// or more throws with the result's error text; otherwise the result dictionary is returned.
 /// </summary>
 Task<Dictionary<string,object>> Call(string path,bool post=false,Dictionary<string,object> data=null,string file=null){return Task.Run(()=>{lock(pipeLock){if(backend==null||backend.HasExited){throw new IOException("Üretim motoru durdu. Masaustu.log dosyasını kontrol et.");}var id=++requestId;var request=new Dictionary<string,object>{{"id",id},{"path",path},{"method",post?"POST":"GET"},{"data",data},{"file",file}};var bytes=Encoding.UTF8.GetBytes(json.Serialize(request)+"\n");backend.StandardInput.BaseStream.Write(bytes,0,bytes.Length);backend.StandardInput.BaseStream.Flush();var line=backend.StandardOutput.ReadLine();if(line==null){throw new IOException("Üretim motoru yanıt vermedi.");}var response=json.Deserialize<Dictionary<string,object>>(line);if(Convert.ToInt32(response["id"])!=id){throw new IOException("Üretim motorunun yanıtı eşleşmedi.");}var inner=(Dictionary<string,object>)response["result"];if(Convert.ToInt32(response["code"])>=400){throw new InvalidOperationException(Get(inner,"error"));}return inner;}});}

 /// <summary>
 /// Any failure lands in the catch, which shows the message and re-enables generate only when no
 /// job is recorded.
 /// </summary>
 async Task RefreshState(){try{
  // updating makes LoadVideo return early while the items are rebuilt, and the placeholder bitmap
  // is drawn once per image list. With a plan, only ready rows whose productionPlan equals
  // planDays as text are kept. With no plan, the last 12 ready rows are kept in reverse order.
  var state=await Call("api/state");videos.BeginUpdate();updating=true;try{var previous=SelectedVideo();videos.Items.Clear();if(!videos.LargeImageList.Images.ContainsKey("placeholder")){var placeholder=new Bitmap(112,112);using(var gfx=Graphics.FromImage(placeholder)){gfx.Clear(Surface);gfx.DrawString("...",new Font("Segoe UI",20,FontStyle.Bold),Brushes.White,new PointF(31,35));}videos.LargeImageList.Images.Add("placeholder",placeholder);}var items=ArrayOf(state,"items").Select(o=>(Dictionary<string,object>)o).Where(row=>Ready(row)&&(planDays==0||(Get(row,"productionPlan")!="All"&&Get(row,"productionPlan")==planDays.ToString()))).ToArray();if(planDays==0){items=items.Reverse().Take(12).ToArray();}
   // Each entry carries its Item in Tag and its check state from selection; ApplyVideoThumbnail
   // switches to the placeholder when no bytes are cached.
   for(int i=0;i<items.Length;i++){var row=items[i];var item=new Item(row,row);var entry=new ListViewItem(Get(row,"title"),ThumbnailKey(item));entry.Tag=item;entry.Checked=selection.Contains(item.Id);videos.Items.Add(entry);ApplyVideoThumbnail(entry);}
   // The previous selection is restored by Id, and the first match wins.
   foreach(ListViewItem entry in videos.Items){if(previous!=null&&((Item)entry.Tag).Id==previous.Id){entry.Selected=true;entry.Focused=true;break;}}status.Text=Get(state,"status");
  }finally{updating=false;videos.EndUpdate();}Buttons();ShowDetails(SelectedVideo(),details);LoadVideo(false);
  var active=Flag(state,"active");
  UpdateIndicators(state);
  // Thumbnail extraction runs without being awaited, so the refresh does not wait for ffmpeg.
  _=LoadNextVideoThumbnail();
  publish.Enabled=generate.Enabled&&Publishable().Length>0;
  // When the worker reports no active work but a job is still recorded, clearing job lets Buttons
  // re-enable generate.
  if(!active&&job.Length>0){job="";Buttons();}}catch(Exception error){generate.Enabled=job.Length==0;status.Text=error.Message;}}
 /// <summary>
 /// An env status of "Okundu · " plus a parsable timestamp is shown in local time as dd.MM
 /// HH:mm:ss; any other text is shown as is.
 /// </summary>
 void UpdateIndicators(Dictionary<string,object> state){var envStatus=Get(state,"envStatus");DateTimeOffset readTime;if(envStatus.StartsWith("Okundu · ")&&DateTimeOffset.TryParse(envStatus.Substring("Okundu · ".Length),out readTime)){envStatus="Okundu · "+readTime.ToLocalTime().ToString("dd.MM HH:mm:ss");}envText.Text=".env · "+envStatus;
  // While telemetry is active, the status bar shows remaining time, for example 4000 seconds as
  // "~1:06:40" and 90 seconds as "~01:30", or a placeholder word when remaining is not a number.
  // The overall percent is clamped to 0–100, or null when it is not a number. Text longer than 30
  // characters is cut to 27 plus an ellipsis. showingTelemetry makes the status revert to the
  // plain text only once, after telemetry stops.
  object telemetryValue;if(state.TryGetValue("telemetry",out telemetryValue)&&telemetryValue is Dictionary<string,object>){var telemetry=(Dictionary<string,object>)telemetryValue;if(Flag(telemetry,"active")&&state.TryGetValue("progress",out telemetryValue)&&telemetryValue is Dictionary<string,object>){var progress=(Dictionary<string,object>)telemetryValue;int remainingSeconds;var remaining=int.TryParse(Get(telemetry,"remaining"),out remainingSeconds)?"~"+TimeSpan.FromSeconds(remainingSeconds).ToString(remainingSeconds>=3600?@"h\:mm\:ss":@"mm\:ss"):"hesaplanıyor";var current=Get(progress,"current");if(current.Length>30){current=current.Substring(0,27)+"…";}status.SetProgress(int.TryParse(Get(telemetry,"overall"),out int exactPercent)?(int?)Math.Max(0,Math.Min(100,exactPercent)):null);status.Text="Kalan "+remaining+" · Toplam "+Get(telemetry,"elapsed")+" sn · "+(Flag(telemetry,"waiting")?"API yanıtı bekleniyor ":"Bu aşama ")+Get(telemetry,"stageSeconds")+" sn · "+Get(progress,"stage")+(current.Length>0?" · "+current:"");showingTelemetry=true;}else if(showingTelemetry){showingTelemetry=false;status.SetProgress(null);status.Text=Get(state,"status");}}
  // Each of the three API labels shows its service name on one line and its status text below.
  object apiStatusValue;if(state.TryGetValue("apiStatus",out apiStatusValue)&&apiStatusValue is Dictionary<string,object>){var apiStatus=(Dictionary<string,object>)apiStatusValue;openAiText.Text="OpenAI\n"+Get(apiStatus,"openai");elevenText.Text="ElevenLabs\n"+Get(apiStatus,"elevenlabs");pixabayText.Text="Pixabay\n"+Get(apiStatus,"pixabay");}
  // An unparsable percent leaves the bar at its previous value, which the text still reports. The
  // wait line appears only when waitSeconds has text, and the ready/failed line appears whenever
  // total is not "0".
  object progressValue;if(state.TryGetValue("progress",out progressValue)&&progressValue is Dictionary<string,object>){var progress=(Dictionary<string,object>)progressValue;int percent;if(int.TryParse(Get(progress,"percent"),out percent)){progressBar.Value=Math.Max(0,Math.Min(100,percent));}string total=Get(progress,"total"),current=Get(progress,"current");flowText.Text="Yayın akışı · "+Get(progress,"flow");string wait=Get(progress,"waitSeconds");progressText.Text="%"+progressBar.Value+" (yaklaşık) · "+Get(progress,"stage")+(current.Length>0?" · "+current:"")+(wait.Length>0?Environment.NewLine+wait+" sn geçti. OpenAI yanıtı bekleniyor.":"")+(total!="0"?Environment.NewLine+Get(progress,"ready")+"/"+total+" hazır · "+Get(progress,"failed")+" hata":"");}
 }
 /// <summary>
 /// Prefers the focused item when it is also selected, then the first selected item, then null.
 /// </summary>
 Item SelectedVideo(){var focused=videos.FocusedItem;if(focused!=null&&focused.Selected)return (Item)focused.Tag;return videos.SelectedItems.Count>0?(Item)videos.SelectedItems[0].Tag:null;}
 /// <summary>
 /// Selects the first ListBox entry with the same Id; a null previous leaves the selection
 /// unchanged.
 /// </summary>
 static void SelectItem(ListBox list,Item previous){for(int i=0;i<list.Items.Count;i++){if(previous!=null&&((Item)list.Items[i]).Id==previous.Id){list.SelectedIndex=i;return;}}}
 /// <summary>
 /// The count shows the total, or selected over total when anything is checked; publish also needs
 /// at least one publishable id.
 /// </summary>
 void Buttons(){previewCount.Text=selection.Count==0?"Toplam "+videos.Items.Count:"Seçilen "+selection.Count+"/"+videos.Items.Count;generate.Enabled=!actionBusy&&job.Length==0;publish.Enabled=generate.Enabled&&Publishable().Length>0;}

 /// <summary>
 /// Publishable means ready and not verified. With nothing checked, this takes up to 60 such items
 /// with plan "30", newest first in list order. Otherwise it returns checked ids found among them,
 /// in selection order.
 /// </summary>
 string[] Publishable(){var ready=videos.Items.Cast<ListViewItem>().Select(entry=>(Item)entry.Tag).Where(item=>Ready(item.Row)&&!Flag(item.Row,"verified")).ToArray();if(selection.Count==0){return ready.Reverse().Where(item=>Get(item.Row,"productionPlan")=="30").Take(60).Select(item=>item.Id).ToArray();}return selection.Where(id=>ready.Any(item=>item.Id==id)).ToArray();}
 /// <summary>
 /// publishAt is shown at UTC+3 with "(TR)", and an unparsable value is dropped. Empty parts are
 /// skipped and the rest are joined by blank lines. Replacing "\n" with "\r\n" turns an existing
 /// "a\r\nb" into "a\r\r\nb", so the second replace folds it back to "a\r\nb".
 /// </summary>
 static void ShowDetails(Item item,TextBox target){if(item==null){target.Clear();return;}var row=item.Row;var publishAt=Get(row,"publishAt");DateTimeOffset parsedPublishAt;var formattedPublishAt=DateTimeOffset.TryParse(publishAt,out parsedPublishAt)?parsedPublishAt.ToOffset(TimeSpan.FromHours(3)).ToString("dd.MM.yyyy HH:mm")+" (TR)":"";target.Text=string.Join("\r\n\r\n",new[]{Get(row,"title"),Get(row,"artwork"),formattedPublishAt,Get(row,"error"),Get(row,"script"),Get(row,"description"),string.Join(", ",ArrayOf(row,"tags")),string.Join("\r\n",ArrayOf(row,"sources"))}.Where(text=>text.Length>0)).Replace("\n","\r\n").Replace("\r\r\n","\r\n");}

 /// <summary>
 /// The key changes with revision, so a new render, for example "abc:3", gets its own thumbnail.
 /// </summary>
 static string ThumbnailKey(Item item){return item.Id+":"+Get(item.Row,"revision");}
 /// <summary>
 /// Missing bytes and a cached null, which marks a failed extraction, both fall back to the
 /// placeholder.
 /// </summary>
 void ApplyVideoThumbnail(ListViewItem entry){var item=(Item)entry.Tag;var key=ThumbnailKey(item);byte[] bytes;if(!videoThumbnails.TryGetValue(key,out bytes)||bytes==null){entry.ImageKey="placeholder";return;}
  // A GDI+ bitmap read from a stream needs that stream kept open, so a copy is stored and both the
  // stream and the original can be disposed; each key is added once.
  var images=videos.LargeImageList;if(!images.Images.ContainsKey(key)){using(var stream=new MemoryStream(bytes))using(var image=new Bitmap(stream)){images.Images.Add(key,new Bitmap(image));}}entry.ImageKey=key;}
 /// <summary>
 /// Extracts at most one thumbnail per call and returns after applying it, so the list fills in
 /// over successive refreshes. Keys already cached, including failures stored as null, and entries
 /// without short.mp4 are skipped. When the form is gone or the entry is the selected one, the
 /// bytes stay cached, nothing is applied, and the loop moves on.
 /// </summary>
 async Task LoadNextVideoThumbnail(){
  foreach(ListViewItem entry in videos.Items){var item=(Item)entry.Tag;var key=ThumbnailKey(item);var videoPath=Path.Combine(Assets(item),"short.mp4");if(videoThumbnails.ContainsKey(key)||!File.Exists(videoPath))continue;var bytes=await Task.Run(()=>ReadVideoThumbnail(videoPath));videoThumbnails[key]=bytes;if(!IsHandleCreated||IsDisposed||ReferenceEquals(SelectedVideo(),entry.Tag))continue;ApplyVideoThumbnail(entry);return;}}
 /// <summary>
 /// The ffmpeg path is chosen in order: the FFMPEG environment value, an FFMPEG= line in the data
 /// folder's .env, the bundled ffmpeg.exe, and finally ffmpeg.exe on PATH.
 /// </summary>
 byte[] ReadVideoThumbnail(string filename){if(!File.Exists(filename))return null;
  var packagedFFmpeg=Path.Combine(InstallRoot,"runtime","ffmpeg","ffmpeg.exe");
  var ffmpeg=Environment.GetEnvironmentVariable("FFMPEG");
  var envPath=Path.Combine(root,".env");
  if(string.IsNullOrWhiteSpace(ffmpeg)&&File.Exists(envPath)){
   var line=File.ReadLines(envPath).FirstOrDefault(value=>value.TrimStart().StartsWith("FFMPEG=",StringComparison.Ordinal));
   // Substring(7) drops the seven characters of "FFMPEG=", and surrounding quotes are trimmed.
   if(line!=null)ffmpeg=line.TrimStart().Substring(7).Trim().Trim('"','\'');
  }
  var path=!string.IsNullOrWhiteSpace(ffmpeg)?ffmpeg:(File.Exists(packagedFFmpeg)?packagedFFmpeg:"ffmpeg.exe");
  // Takes one frame at 0.7 seconds, scales it to fit a 112×112 box keeping its aspect ratio, pads
  // it centred, and writes PNG to stdout.
  var startInfo=new ProcessStartInfo(){FileName=path,Arguments="-nostdin -v error -ss 0.7 -i \""+filename+"\" -frames:v 1 -vf scale=112:112:force_original_aspect_ratio=decrease,pad=112:112:(ow-iw)/2:(oh-ih)/2:0x1d2025 -f image2pipe -vcodec png pipe:1",WorkingDirectory=root,UseShellExecute=false,CreateNoWindow=true,RedirectStandardOutput=true};
  // Stdout is copied while the process runs so a full pipe cannot stall ffmpeg. After 7 seconds
  // the process is killed and null returned, and a nonzero exit or empty output also gives null.
  using(var process=Process.Start(startInfo))using(var stream=new MemoryStream()){var copy=process.StandardOutput.BaseStream.CopyToAsync(stream);if(!process.WaitForExit(7000)){process.Kill();return null;}copy.GetAwaiter().GetResult();return process.ExitCode==0&&stream.Length>0?stream.ToArray():null;}}
 string Assets(Item item){return Path.Combine(root,"data",item.Id);}
 void PausePreview(){player.Pause();previewPlaying=false;}
 /// <summary>
 /// With no selection or an unready item, the player is closed and hidden, and displayed is cleared
 /// so the next video reloads.
 /// </summary>
 void LoadVideo(bool play){if(updating)return;var item=SelectedVideo();if(item==null||!Ready(item.Row)){if(player.Source!=null){player.Close();player.Source=null;}videoHost.Hide();displayed="";previewPlaying=false;return;}
  // The source reloads only when id, revision or photoCount changes, so a new photo count reloads
  // even at the same revision.
  var key=item.Id+":"+Get(item.Row,"revision")+":"+Get(item.Row,"photoCount");if(key!=displayed){previewPlaying=false;player.Close();player.Source=new Uri(Path.Combine(Assets(item),"short.mp4"));displayed=key;}if(play){player.Play();previewPlaying=true;}videoHost.Show();}
 // Mono off Windows cannot shell-open an address or a folder (it reports the file missing), so there
 // xdg-open opens it.
 static void Open(string path){if(path.Length>0)Process.Start(Environment.OSVersion.Platform==PlatformID.Unix?new ProcessStartInfo("xdg-open","\""+path+"\""){UseShellExecute=false}:new ProcessStartInfo(path){UseShellExecute=true});}
 /// <summary>
 /// actionBusy stops a second sign-in while one runs. The call posts account index 1, opens the
 /// returned URL, refreshes, and Buttons in finally restores the button states.
 /// </summary>
 async Task SignIn(){if(actionBusy)return;actionBusy=true;generate.Enabled=publish.Enabled=false;try{var result=await Call("api/youtube/connect",true,new Dictionary<string,object>{{"accountIndex",1}});status.Text="Tarayıcı çıkışı hazırlanıyor...";Open(Get(result,"url"));await RefreshState();}catch(Exception error){status.Text=error.Message;}finally{actionBusy=false;Buttons();}}
 void OpenAssets(){var item=SelectedVideo();if(item!=null&&Ready(item.Row))Open(Assets(item));}
 void OpenStudio(){var item=SelectedVideo();if(item!=null&&Get(item.Row,"youtubeId").Length>0)Open("https://studio.youtube.com/video/"+Uri.EscapeDataString(Get(item.Row,"youtubeId"))+"/edit");}
 /// <summary>
 /// Posts the item id to the api/capcut action with the other buttons disabled and shows the
 /// returned message.
 /// </summary>
 async Task AddCapCut(){var item=SelectedVideo();if(item==null||!Ready(item.Row))return;actionBusy=true;generate.Enabled=publish.Enabled=false;try{var result=await Call("api/capcut",true,new Dictionary<string,object>{{"id",item.Id}});status.Text=Get(result,"message");}catch(Exception error){status.Text=error.Message;}finally{actionBusy=false;Buttons();}}
 /// <summary>
 /// The file dialog comes first, so cancelling changes nothing. The picked image is saved at
 /// position 0, then the api/capcut call runs, and its delivery text is added to the status when
 /// present.
 /// </summary>
 async Task AddSceneFrame(){var item=SelectedVideo();if(item==null||!Ready(item.Row))return;using(var chooser=new OpenFileDialog(){Title="Hazır sahne resmi seç",Filter="Resim (*.png;*.jpg;*.jpeg;*.webp)|*.png;*.jpg;*.jpeg;*.webp"}){if(chooser.ShowDialog(this)!=DialogResult.OK)return;actionBusy=true;generate.Enabled=publish.Enabled=false;try{await Call("api/video/photo",true,new Dictionary<string,object>{{"id",item.Id},{"action","save"},{"position",0}},chooser.FileName);string delivery=Get(await Call("api/capcut",true,new Dictionary<string,object>{{"id",item.Id}}),"delivery");status.Text=delivery.Length>0?"Sahne resmi eklendi · "+delivery:"Sahne resmi eklendi.";await RefreshState();}catch(Exception error){status.Text=error.Message;}finally{actionBusy=false;Buttons();}}}
 /// <summary>
 /// Thumbnails are read into memory so the image files stay unlocked, and they are disposed after
 /// the dialog closes. Checked is set before an item joins the list, so building the list posts no
 /// select. Each successful action closes the dialog and reopens Photos to reload. "Add to empty
 /// slot" uses the selected row's slot, or with none, the second word of the last scene plus one,
 /// so "X 5" gives 6. Activating an entry opens a present image, or else asks for a file for that
 /// slot.
 /// </summary>
 async Task Photos(Item selected=null){var item=selected??SelectedVideo();if(item==null||!Ready(item.Row))return;var state=await Call("api/video/photos",false,new Dictionary<string,object>{{"id",item.Id}});var items=ArrayOf(state,"items").Cast<Dictionary<string,object>>().ToArray();var images=new ImageList(){ImageSize=new Size(132,74),ColorDepth=ColorDepth.Depth32Bit};var pictures=new List<Image>();for(int i=0;i<items.Length;i++){var image=items[i];var path=Get(image,"thumbnailPath");var stream=new MemoryStream(File.ReadAllBytes(path));var picture=Image.FromStream(stream);pictures.Add(picture);images.Images.Add(Get(image,"name"),picture);}using(var form=new Form(){Text="Sahne kartları · "+Get(item.Row,"title"),Width=1060,Height=520,Owner=this,AutoScaleMode=AutoScaleMode.Dpi,AutoScaleDimensions=new SizeF(96,96),StartPosition=FormStartPosition.CenterParent}){var list=new ListView(){Dock=DockStyle.Fill,View=View.LargeIcon,LargeImageList=images,MultiSelect=false,CheckBoxes=true,FullRowSelect=true};for(int i=0;i<items.Length;i++){var image=items[i];var label=Get(image,"scene")+" · "+Get(image,"source")+" · "+Get(image,"style");if(Get(image,"status")=="missing")label+=" · Boş: Ekle";var subitem=new ListViewItem(label,Get(image,"name"));subitem.Tag=image;subitem.Checked=Flag(image,"selected");subitem.SubItems.Add(Get(image,"status"));list.Items.Add(subitem);}var toolbar=new FlowLayoutPanel(){Dock=DockStyle.Top,Height=48,Padding=new Padding(12,8,12,8)};var add=ActionButton(toolbar,"Boş slota ekle",async()=>{var entry=list.SelectedItems.Count>0?list.SelectedItems[0]:null;var row=entry==null?null:(Dictionary<string,object>)entry.Tag;using(var chooser=new OpenFileDialog(){Title=row==null?"Sahne resmi seç":Get(row,"scene")+" resmi seç",Filter="Resim (*.png;*.jpg;*.jpeg;*.webp)|*.png;*.jpg;*.jpeg;*.webp"}){if(chooser.ShowDialog(form)!=DialogResult.OK)return;var position=row==null?int.Parse(Get((Dictionary<string,object>)items[items.Length-1],"scene").Split(' ')[1])+1:int.Parse(Get(row,"slot"));await Act("api/video/photo",data:new Dictionary<string,object>{{"id",item.Id},{"action","save"},{"position",position}},file:chooser.FileName);form.Close();await Photos(item);}});if(list.SelectedItems.Count==0||!Flag((Dictionary<string,object>)list.SelectedItems[0].Tag,"present"))add.Enabled=false;ActionButton(toolbar,"Yükle ve seç",async()=>{using(var chooser=new OpenFileDialog(){Title="Kendi sahne resmini seç",Filter="Resim (*.png;*.jpg;*.jpeg;*.webp)|*.png;*.jpg;*.jpeg;*.webp"}){if(chooser.ShowDialog(form)!=DialogResult.OK)return;await Act("api/video/photo",data:new Dictionary<string,object>{{"id",item.Id},{"action","import"}},file:chooser.FileName);form.Close();await Photos(item);}});if(selection.Contains(item.Id))ActionButton(toolbar,"Sahneleri yeniden seç",async()=>{if(await Act("api/video/photo",data:new Dictionary<string,object>{{"id",item.Id},{"action","regenerate"}})){form.Close();await Photos(item);}});list.ItemChecked+=async(s,e)=>{if(await Act("api/video/photo",data:new Dictionary<string,object>{{"id",item.Id},{"action","select"},{"name",Get((Dictionary<string,object>)e.Item.Tag,"name")},{"selected",e.Item.Checked}})){form.Close();await Photos(item);}};list.SelectedIndexChanged+=(s,e)=>{var entry=list.SelectedItems.Count>0?list.SelectedItems[0]:null;var selectedRow=entry==null?null:(Dictionary<string,object>)entry.Tag;var exists=selectedRow!=null&&Flag(selectedRow,"present");if(add!=null)add.Enabled=entry!=null&&!exists;};if(list.SelectedItems.Count==0||Get((Dictionary<string,object>)list.SelectedItems[0].Tag,"script")==""){add.Enabled=false;}list.ItemActivate+=async(s,e)=>{if(list.SelectedItems.Count==0)return;var image=(Dictionary<string,object>)list.SelectedItems[0].Tag;if(Flag(image,"present")){Open(Get(image,"path"));return;}using(var chooser=new OpenFileDialog(){Title=Get(image,"scene")+" için sahne resmi seç",Filter="Resim (*.png;*.jpg;*.jpeg;*.webp)|*.png;*.jpg;*.jpeg;*.webp"}){if(chooser.ShowDialog(form)==DialogResult.OK&&await Act("api/video/photo",data:new Dictionary<string,object>{{"id",item.Id},{"action","save"},{"position",int.Parse(Get(image,"slot"))}},file:chooser.FileName)){form.Close();await Photos(item);}}};form.Controls.Add(list);form.Controls.Add(toolbar);form.ShowDialog(this);}images.Dispose();foreach(var picture in pictures)picture.Dispose();}
}
