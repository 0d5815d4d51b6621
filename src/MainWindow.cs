using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Resources;
using System.IO;

using ControlLibrary;
using NotifyIconMsg;
using Windows.Devices.Power;
using BatteryCapa.Properties;
using SystemEvents = Microsoft.Win32.SystemEvents;
using PowerModeChangedEventArgs = Microsoft.Win32.PowerModeChangedEventArgs;
using PowerModes = Microsoft.Win32.PowerModes;
using PowerLineStatus = System.Windows.Forms.PowerLineStatus;
using SystemInformation = System.Windows.Forms.SystemInformation;
using BatteryChargeStatus = System.Windows.Forms.BatteryChargeStatus;

namespace BatteryCapa {
public partial class MainWindow : Window {
 ///<summary>External demand wait message</summary>
 public static bool Warning=false;
 ///<summary>Theme color</summary>
 ColorTheme _Theme=new ColorTheme();
 ///<summary>Battery check timer</summary>
 DispatcherTimer _timer=new DispatcherTimer();
 ///<summary>Delayed check timer</summary>
 DispatcherTimer _delay=new DispatcherTimer();
 ///<summary>Check power status</summary>
 PowerLineStatus _power=PowerLineStatus.Unknown;
 ///<summary>Tray notify</summary>
 NotifyIconEx _notify;
 ///<summary>Setting flag</summary>
 bool _setting=false;
 ///<summary>Aggregate battery complex object</summary>
 static Battery AggBattery=Battery.AggregateBattery;
 ///<summary>Low level flag</summary>
 bool _lowLevel=false;
 ///<summary>Window handle</summary>
 IntPtr Handle{ get{ return new WindowInteropHelper(this).Handle; } }

 ///<summary>Size change rate</summary>
 const double scaleStep=0.1, minScale=0.4, maxScale=1.4;

 #region Initialize
 public MainWindow() {
  InitializeComponent();
  // Synchronous context operation initialization settings
  Loaded+=MainWindow_Loaded;
  Title=Properties.Resources.Title;
  // Drag operation
  MouseLeftButtonDown+=(s,e) => DragMove();

  // Tray notify
  _notify=new NotifyIconEx(new Uri(App._moduleIcon), Title,TrayMenu());

  // Battery capacity change event registration
  AggBattery.ReportUpdated+=AggBattery_ReportUpdated;
  // power change event
  SystemEvents.PowerModeChanged+=SystemEvents_PowerModeChanged;

  // Timer initialization
  _timer.Interval=new TimeSpan(0,3,0);
  _timer.Tick+=timer_Tick;
  _timer.Start();
  // Delay check
  _delay.Interval=new TimeSpan(0,0,30);
  _delay.Tick+=(s,e) => {if(_delay.IsEnabled) _delay.Stop(); timer_Tick(s,e); };
 }

 void MainWindow_Loaded(Object sender,RoutedEventArgs e) {
  // Set the color of the inner frame. Mouse move effect on,theme subscribe on,rouded off
  _Theme.Setup(this,false,true,false);

  //< Window message processing
  HwndSource src=HwndSource.FromHwnd(Handle);
  src.AddHook(WndProc);

  // Top setting
  Topmost=Settings.Default.TopMost;

  // Battery level check wave start check
  if(Visibility.Visible==wave.Visibility) {
   int level,watts;
   GetStatus(out level,out watts);
   // The wave animates only above the low level; at or below it, it stays still.
   if(Settings.Default.MinLevel<level) wave.Animation(true);
  }
 }
#endregion

#region Message
 ///<summary>Window message processing</summary>
 IntPtr WndProc(IntPtr hwnd,int msg,IntPtr wParam,IntPtr lParam,ref bool handled) {
  // System menu message processing
  Win32API.SystemMenu(null,msg,wParam,ref handled);

  // Minimize and restore are forwarded to the wave so its overlap frame follows the window state.
  if(0x0005==msg) { // WM_SIZE
   // For overlap frame operation
   switch(wParam.ToInt32()) {
   case 0: wave.Minimize(false);break; // SIZE_RESTORED
   case 1: wave.Minimize(true);break; // SIZE_MINIMIZED
   case 2: break; // SIZE_MAXIMIZED
   }
   // Left unhandled, so the window's own handler still updates WindowState.
  }
  // Color change processing
  if(_Theme.CheckTheme(this,msg,lParam,false)) {
   //< Recreate the tray menu
   _notify.ContextMenu=TrayMenu();
   handled=true;
  }

  // Zero is returned even when handled, as the theme messages expect.
  return IntPtr.Zero;
 }
#endregion


#region Tray Menu
// Build a tray context menu
ContextMenu TrayMenu() {
 ContextMenu menu=new ContextMenu();
 menu.Opened+=Tray_MenuOpening;

 MenuItem item;
 item=new MenuItem();
 item.Header=Properties.Resources.M_TopMost;
 item.Name="topMost";
 item.Click+=Tray_TopMost_Click;
 menu.Items.Add(item);

 item=new MenuItem();
 item.Header=Properties.Resources.M_Startup;
 item.Name="startup";
 item.Click+=Tray_Startup_Click;
 menu.Items.Add(item);

 item=new MenuItem();
 item.Header=ControlLibrary.Properties.Resources.M_Config;
 item.Click+=Tray_Setting_Click;
 Image icon=new Image(); icon.Source=FindResource("Confg") as BitmapImage;
 icon.Width=icon.Height=16;
 item.Icon=icon;
 menu.Items.Add(item);

 item=new MenuItem();
 item.Header=Properties.Resources.M_Command;
 item.Click+=Tray_Command_Click;
 // The command item is usable only when speech recognition is available, and its icon shows that
 // state.
 item.IsEnabled=App.VListen.Enable;
 icon=new Image();
 icon.Source=(item.IsEnabled ? FindResource("MicOn") : FindResource("MicOff")) as BitmapImage;
 icon.Width=icon.Height=16;
 item.Icon=icon;
 menu.Items.Add(item);

 //< Separator
 menu.Items.Add(new Separator());

 //< Version dialogue
 item=new MenuItem();
 item.Header=ControlLibrary.Properties.Resources.M_Version;
 item.Click+=Tray_Version_Click;
 icon=new Image();
 icon.Source=FindResource("Help") as BitmapImage;
 icon.Width=icon.Height=16;
 item.Icon=icon;
 menu.Items.Add(item);

 //< Separator
 menu.Items.Add(new Separator());

 item=new MenuItem();
 item.Header=ControlLibrary.Properties.Resources.M_Close;
 item.Click+=Tray_Exit_Click;
 icon=new Image(); icon.Source = FindResource("Close") as BitmapImage;
 icon.Width=icon.Height=16;
 item.Icon=icon;
 menu.Items.Add(item);

 return menu;
}

///<summary>Update status when tray menu is opened</summary>
void Tray_MenuOpening(object sender,RoutedEventArgs e) {
 ContextMenu cm=sender as ContextMenu;
 if(null==cm) return;

 //< Destination menu item update
 MenuItem item;
 foreach(object obj in cm.Items) {
  item=obj as MenuItem;
  if(null==item) continue;
  switch(item.Name) {
  case "topMost":
   item.IsCheckable=true;
   item.IsChecked=this.Topmost;
   break;
  case "startup":
   item.IsCheckable=true;
   // Startup is shown as checked when the shortcut file exists, so the check mark follows the
   // disk, not a setting.
   item.IsChecked=File.Exists(App.StartupFile);
   break;
  }
 }
}

// ContextMenu event

void Tray_TopMost_Click(object sender,RoutedEventArgs e) {
 MenuItem item=sender as MenuItem; //< Check type
 Topmost=item.IsChecked;
 Settings.Default.TopMost=Topmost;
}

void Tray_Startup_Click(object sender,RoutedEventArgs e) {
 bool check=(sender as MenuItem).IsChecked;
 // IsChecked has already toggled on click, so the inverted value is passed.
 App.StartupShortcut(!check);
}

void Tray_Setting_Click(object sender,RoutedEventArgs e) {
 Setting();
}

void Tray_Command_Click(object sender,RoutedEventArgs e) {
 Command();
}

void Tray_Version_Click(object sender,RoutedEventArgs e) {
 App.AboutDlg(Handle);
}

void Tray_Exit_Click(object sender,RoutedEventArgs e) {
 EndAnimation();
}
#endregion

 ///<summary>End with animation</summary>
 public void EndAnimation() {
  //< If it is under operation, it will end immediately
  if(Visibility.Visible!=wave.Visibility || WindowState.Minimized==WindowState) {
   Application.Current.Shutdown();   
   return;
  }
  // Animation end start
  wave.Animation(false);
  // Allows 1 second for the closing wave animation before shutdown. Tick is attached after Start,
  // which is fine because the first tick is 1 s away.
  DispatcherTimer timer=new DispatcherTimer() { Interval=TimeSpan.FromMilliseconds(1000) }; timer.Start();
  timer.Tick+=(s,a) => { timer.Stop(); Application.Current.Shutdown(); };
 }

 ///<summary>Setup,on source initialized</summary>
 protected override void OnSourceInitialized(EventArgs e) {
  //< Restore scale
  wave.scale.ScaleX=wave.scale.ScaleY=Settings.Default.Scale;

  // Initial battery status
  GetPowerType();

  //< Window position correction

  // Without position value specification, the center of the wave display is set

  // Get work area from the saved position
  System.Windows.Point left_top=new System.Windows.Point(-1,-1);
  DpiScale dpis=VisualTreeHelper.GetDpi(this);
  Rect area=SystemParameters.WorkArea;
  string[] data=Settings.Default.MainWindow.Split(',');
  // The saved string needs at least ten fields, and fields 7 and 8 hold the left/top position. If
  // either fails to parse, it stays at -1.
  if(9<data.Length) {
   double px;
   if(Double.TryParse(data[7],out px)) left_top.X=px;
   double py;
   if(Double.TryParse(data[8],out py)) left_top.Y=py;
   area=DpiHelper.ScreenArea(left_top,ref dpis);
  }

  // When displaying a wave, calculate the size to display the whole body
  double wwidth=wave.Width * dpis.DpiScaleX * Settings.Default.Scale, wheight=wave.Height * dpis.DpiScaleY * Settings.Default.Scale;
  // Centered only when neither coordinate was restored. The area is in DIPs and the wave size is
  // in pixels, so the area is scaled by DPI before subtracting.
  if(-1==left_top.X && -1==left_top.Y) {
	left_top.X=(area.Width * dpis.DpiScaleX - wwidth) / 2;
	left_top.Y=(area.Height * dpis.DpiScaleY - wheight) / 2;
  }

  int left=(int)left_top.X, top=(int)left_top.Y;
  int right=(int)(left + wwidth), bottom=(int)(top + wheight);

  //< Screen display range correction
  Win32API.CheckScreen(ref left,ref top,ref right,ref bottom);

  // Change position without resizing
  Win32API.SetWindowPos(this.Handle,IntPtr.Zero,
      left,top,0,0,0x0001 | 0x0010); // SWP_NOSIZE | SWP_NOACTIVATE

  //< Fixed window size with composite graph display.
  if(Visibility.Visible==wave.Visibility) {
   // Equal Min and Max pin the window to the scaled wave size so it cannot be resized.
   MinWidth=MaxWidth=wwidth;
   MinHeight=MaxHeight=wheight;
  }

  base.OnSourceInitialized(e);
 }

 ///<summary>Setting and save,on closing</summary>
 protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
  //< Window position setting storage
  Settings.Default.MainWindow=Win32API.GetWindowPosition(this,"");
  // Wave parameter save
  Settings.Default.WaveBoard=wave.WaveBoard;
  Settings.Default.RingBoard=wave.RingBoard;
  Settings.Default.SaveSetting();

  // Resource release
  if(null!=_notify) _notify.Dispose();

  base.OnClosing(e);
 }

 ///<summary>Key down,on key down</summary>
 protected override void OnKeyDown(KeyEventArgs e) {
  switch(e.Key) {
  // End
  case Key.Escape: EndAnimation();return;
  // Version
  case Key.V: App.AboutDlg(Handle);break;
  // Size up
  case Key.Prior: case Key.U: SetScale(wave.scale.ScaleX + scaleStep);break;
  // Size down
  case Key.Next: case Key.D: SetScale(wave.scale.ScaleX - scaleStep);break;
  // centering
  case Key.Home: Win32API.CenterScreen(Handle);break;

  // Arrow keys
  case Key.Left: Move(Key.Left);break;
  case Key.Up: Move(Key.Up);break;
  case Key.Right: Move(Key.Right);break;
  case Key.Down: Move(Key.Down);break;

  // Battery report test
  case Key.Z: AggBattery_ReportUpdated(null,10);break; // Read charge percentage
  case Key.T: AggBattery_ReportUpdated(null,11);break; // Read status
  // Wavy on off
  case Key.W: wave.WaveBoard=!wave.WaveBoard;break;
  // Ring on off
  case Key.R: if(wave.Charging) wave.RingBoard=!wave.RingBoard;break;
  // Attention ray
  case Key.A: 
   // The ray toggle, and its saved setting, apply only while discharging at a low level.
   if(!wave.Charging && _lowLevel) {
	wave.Attention=!wave.Attention;
	Settings.Default.Attention=wave.Attention;
   }
   break;
  // Command
  case Key.C: Command();return;
  // Balloon tip font size
  case Key.N: ++Settings.Default.TipSize;return;
  case Key.M: --Settings.Default.TipSize;return;

  // Setting
  case Key.S: Setting();return;
  }
  base.OnKeyDown(e);
 }

 ///<summary>Dialog Setting</summary>
 public void Setting() {
  // _setting guards against re-entry from keys, tray and voice commands. While it is set, battery
  // reports are also ignored.
  if(_setting) return;
  _setting=true;

  // Stop checking
  if(_timer.IsEnabled) _timer.Stop();

  // Current battery capacity
  double progress=Visibility.Visible==wave.Visibility ? wave.Progress : 100;
  // External demand wait message
  MainWindow.Warning=true;

  // Display status
  Display();

  // Setting dialog
  SettingDlg dlg=new SettingDlg(progress){ Owner=this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
  dlg.ShowDialog();

  // Activate check
  if(!_timer.IsEnabled) _timer.Start();

  // Cleared before GetPowerType so that its refresh is not rejected by the _setting guard.
  _setting=false;
  GetPowerType();
 }

 ///<summary>Command dialog</summary>
 public void Command() {
  if(_setting) return;
  _setting=true;

  // Stop checking
  if(_timer.IsEnabled) _timer.Stop();

  // Command dialog
  CommandDlg dlg=new CommandDlg() { Owner=this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
  dlg.ShowDialog();

  // Activate check
  if(!_timer.IsEnabled) _timer.Start();

  _setting=false;
  GetPowerType();
 }

 ///<summary>When the DPI of the monitor changes, it responds with move. 
 /// SourceInitialize → DpiChanged → LocationChanged → Activated → ContentRendered → Loaded</summary>
 protected override void OnDpiChanged(DpiScale oldDpi,DpiScale newDpi) {
  //< Correct to the position on the new screen when the DPI movement
  int left=(int)(this.Left * oldDpi.DpiScaleX);
  int top=(int)(this.Top * oldDpi.DpiScaleY);
  int right=(int)(left + this.Width * oldDpi.DpiScaleX);
  int bottom=(int)(top + this.Height * oldDpi.DpiScaleY);

  // Screen correction
  Win32API.CheckScreen(ref left,ref top,ref right,ref bottom);
  Left=left / newDpi.DpiScaleX;
  Top=top / newDpi.DpiScaleY;
 }

 ///<summary>Moving display position</summary>
 void Move(Key key) {
  switch(key) {
  case Key.Up: Top-=8;break;
  case Key.Down: Top+=8;break;
  case Key.Left: Left-=8;break;
  case Key.Right: Left+=8;break;
  }
 }

 ///<summary>Magnification setting</summary>
 void SetScale(double rate,bool save=true) {
  //< Invalid during text display
  if(Visibility.Visible!=wave.Visibility) return;
  // Range specification
  if(rate<minScale) rate=minScale;
  else if(maxScale<rate) rate=maxScale;

  // The size is reapplied only on a real change, but the clamped rate is still saved either way.
  if(rate!=wave.scale.ScaleX) {
   // Apply wave display magnification
   wave.scale.ScaleX=wave.scale.ScaleY=rate;

   // Fix the window size to the scaled wave size
   DpiScale dpis=VisualTreeHelper.GetDpi(this);
   this.MinWidth=this.MaxWidth=wave.Width * dpis.DpiScaleX * rate;
   this.MinHeight=this.MaxHeight=wave.Height * dpis.DpiScaleY * rate;
  }
  // Storing settings
  if(save) Settings.Default.Scale=rate;
 }

 ///<summary>Touch screen support</summary>
 void Panel_TouchUp(object sender,TouchEventArgs e) {
  if(Visibility.Visible!=wave.Visibility) {
   // Error emphasis
   string tip=Properties.Resources.NO_Battery;
   // Read aloud
   Readaloud(tip);
   // Balloon tip
   MsgBox.PopupTip(icon,tip,Colors.Red,Colors.AntiqueWhite,
    System.Windows.Controls.Primitives.PlacementMode.Center,2000, Settings.Default.TipSize);
   return;
  }
  AggBattery_ReportUpdated(null,11);
 }

 /// <summary>Battery capacity monitoring timer</summary>
 void timer_Tick(object sender,EventArgs e) {
  AggBattery_ReportUpdated(null,null);
 }

 #region Composite graph processing
 /// <summary>Composite graph update and warning operation</summary>
 void Progress(int per) {
  // Color setting
  Color col=per <= Settings.Default.MinLevel ? Settings.Default.WarningCL : Settings.Default.WarningCH;

  // Batteries and surrounding composites display
  Progress(per,
   Settings.Default.MinLevel,Settings.Default.MaxLevel,
   col,
   Settings.Default.WaveColor,Settings.Default.RingColor,Settings.Default.TextColor,
   false);
 }

 /// <summary>Composite graph update and warning operation</summary>
 public void Progress(int per,int min,int max,Color warningCL,Color waveColor,Color ringColor,Color textColor,bool test=false) {
  wave.Progress=per;

  // Low detection
  _lowLevel=(per <= min);
  bool highLevel=max <= per;
  bool warningLevel=_lowLevel || highLevel;

  // Warning display when warning ratio is exceeded
  if(warningLevel || test) {
   wave.WaveColor=warningCL;
   wave.RingColor=warningCL;
   // Below 35 percent the text sits over a mostly empty background, so the warning color itself is
   // used; above that the inverted color keeps it readable against the wave.
   wave.TextColor=(per < 35) ? warningCL : ColorCheck.Inverted(warningCL);

   // Warning message during charging
   if(100!=per && MainWindow.Warning) {
	MainWindow.Warning=false;
	String msg=_lowLevel ? Settings.Default.WarningMS : Settings.Default.WarningCS;
	// A low warning applies only while discharging and a high warning only while charging; test
	// forces the message through.
	bool dischargingLow=(!wave.Charging && _lowLevel);
	bool chargingHigh=wave.Charging && highLevel;
	if(dischargingLow || chargingHigh || test) {
	 // Read aloud
	 Readaloud(msg);
	 // Balloon tip
	 MsgBox.PopupTip(this,msg,warningCL,Colors.AntiqueWhite,
	  System.Windows.Controls.Primitives.PlacementMode.Bottom,2000, Settings.Default.TipSize);
	}
   }

   //< Ray
   if(Settings.Default.Attention) {
	// With the setting off, the ray is left as it is; in the normal branch below it is always
	// cleared.
	wave.Attention=((!wave.Charging || test) && _lowLevel);
   }
  } else {
   wave.WaveColor=waveColor;
   wave.RingColor=ringColor;
   wave.TextColor=textColor;
   wave.Attention=false;
  }
 }

 ///<summary>Battery error display</summary>
 void ErrorIcon() {
  StockIcon stockIcon=new StockIcon();
  stockIcon.Identifier=StockIconIdentifier.Warning;
  stockIcon.Small=false; stockIcon.LinkOverlay=false; stockIcon.Selected=false;

  icon.Source=stockIcon.Bitmap; icon.Width=icon.Height=32;
  this.Width=icon.Width; this.Height=icon.Height;
  wave.Visibility=Visibility.Hidden;
  stop.Visibility=Visibility.Visible;
 }

 ///<summary>Restore the wave display</summary>
 void Display() {
  //< Under wave display NOP
  if(Visibility.Visible==wave.Visibility) return;

  wave.Visibility=Visibility.Visible;
  stop.Visibility=Visibility.Hidden;
 }
 #endregion

 /// <summary>Power change notification</summary>
 void SystemEvents_PowerModeChanged(object sender,PowerModeChangedEventArgs e) {
  switch(e.Mode) {
  // Status change event received even in case of AC power or battery capacity update
  case PowerModes.StatusChange:
   PowerLineStatus power=SystemInformation.PowerStatus.PowerLineStatus;
   // StatusChange also fires on capacity updates; the balloon is shown only when the AC/battery
   // state actually changes.
   if(_power!=power) {
	_power=power;
	Notifier();
   }
   break;

  // Resume
  case PowerModes.Resume:
   // Restart check timer       
   if(!_timer.IsEnabled) _timer.Start();
   // The delayed check also runs after resume, because the charge reading can be unstable just
   // after waking.
   if(!_delay.IsEnabled) _delay.Start();

   GetPowerType();
   break;

  case PowerModes.Suspend:
   // Stop check timer       
   if(_timer.IsEnabled) _timer.Stop();
   if(_delay.IsEnabled) _delay.Stop();
   break;
  }
 }

 ///<summary>Window minimized</summary>
 public void Minimize() {
  if(WindowState.Minimized!=this.WindowState)
   WindowState=WindowState.Minimized;
 }

 ///<summary>Start,force window to the top of the queue</summary>
 public void OnSetForce() {
  if(WindowState!=WindowState.Normal) WindowState=WindowState.Normal;
  Win32API.SetForceForegroundWindow(Handle);
 }

 ///<summary>Command reading,test</summary>
 public void OnSpeaking(int no) {
  AggBattery_ReportUpdated(null,no);
 }

  ///<summary>read aloud text</summary>
 public void Readaloud(string msg) {

  //< Disabled in the current environment
  if(!App.VTalk.Talk || String.IsNullOrEmpty(msg)) return;
  // Any speech in progress is cancelled so the newest message is the one heard.
  App.VTalk.SpeakAsyncCancelAll();
  // Pause the speech recognition engine before pronouncing
  if(App.VListen.Active) {
   App.VListen.SetState(false);
   // Recognition is paused for 3000 ms so the engine does not take the spoken text as a command; a
   // new one-shot timer is created on each call.
   DispatcherTimer timer=new DispatcherTimer() { Interval=TimeSpan.FromMilliseconds(3000) }; timer.Start();
   timer.Tick+=(s,a) => { timer.Stop(); App.VListen.SetState(true); };
  }
  // Read aloud perform
  App.VTalk.Readaloud(msg,true);
 }

 /// <summary>Power change notification</summary>
 void Notifier() {
  string tip=GetPowerType();
  // The balloon needs non-empty text; a blank line keeps it showing.
  if(String.IsNullOrEmpty(tip)) tip=" \n";

  // Balloon tip
  _notify.ShowBalloonTip(500,Properties.Resources.PowerStatus,tip,ToolTipIconEx.Info);
 }
 /// <summary>AC power supply/battery check</summary>
 string GetPowerType() {
  /* AC/Battery Status SystemInformation.PowerStatus.PowerLineStatus
     Online: AC
     Offline: battery
     Unknown: indeterminate */

  string pwr=Properties.Resources.Unknown;
  _power=SystemInformation.PowerStatus.PowerLineStatus;
  switch(_power) {
  case PowerLineStatus.Online: //< AC power
   pwr=Properties.Resources.ACPower;
   // Error check
   if(BatteryCheck()<0) {
	wave.Visibility=Visibility.Hidden;
	stop.Visibility=Visibility.Visible;
	icon.Source=new BitmapImage(new Uri("pack://application:,,,/Resources/AcPower.ico"));
	icon.Width=icon.Height=48;
	this.Width=icon.Width; this.Height=icon.Height;

	// Tip recording
	Settings.Default.TipText=pwr;

	return pwr;
   }
   Display();
   // Charging
   wave.Charging=true;
   // A refresh runs at once so the wave shows the new state without waiting for the 3-minute
   // timer.
   timer_Tick(this,EventArgs.Empty);
   break;
  case PowerLineStatus.Offline: //< Battery
   pwr=Properties.Resources.IsBattery;
   Display();
   //The charge rate is unstable immediately after switching to battery, so correct it
   if(!_delay.IsEnabled) _delay.Start();
   wave.Charging=false;
   timer_Tick(this,EventArgs.Empty);
   break;
  case PowerLineStatus.Unknown: // Unknown
   // An unknown power line hides the wave behind the warning icon. Display only brings the wave
   // back on the next Online or Offline result.
   ErrorIcon();
   Settings.Default.TipText=pwr;
   break;
  }

  return pwr;
 }

 /// <summary>Battery status check</summary>
 int BatteryCheck() {
  BatteryChargeStatus batStatus=SystemInformation.PowerStatus.BatteryChargeStatus;
  if(BatteryChargeStatus.Unknown==batStatus) {
   Settings.Default.TipText=Properties.Resources.Unknown;
   ErrorIcon();
   return -1;
  }

  // Flags are tested in this order, so High or Low wins even when Charging is also set; Charging
  // is only reported when no level flag is present.
  if((BatteryChargeStatus.High & batStatus)==BatteryChargeStatus.High) {
   return 3;
  }
  if((BatteryChargeStatus.Low & batStatus)==BatteryChargeStatus.Low) {
   return 2;
  }
  if((BatteryChargeStatus.Critical & batStatus)==BatteryChargeStatus.Critical) {
   return 1;
  }
  if((BatteryChargeStatus.Charging & batStatus)==BatteryChargeStatus.Charging) {
   return 0;
  }
  // Reached only when none of the level or charging flags is set.
  if((BatteryChargeStatus.NoSystemBattery & batStatus)==BatteryChargeStatus.NoSystemBattery) {
   Settings.Default.TipText=Properties.Resources.NO_Battery;
   ErrorIcon();
   return -2;
  }
  return -3;
 }

 /// <summary>Read battery status</summary>
 void AggBattery_ReportUpdated(Battery sender,Object args) {
  // During setting operation event rejection
  if(_setting) return;
  // External demand wait message
  MainWindow.Warning=true;

  int per;
  int watts;
  string tip=GetStatus(out per,out watts);
  // A negative percentage means there is no battery, so nothing is updated.
  if(per<0) return;

  // Charge percentage text
  string chg=String.Format(Properties.Resources.ChargPar,per);

  // In case of THREAD to communicate with main flow support UI information
  this.Dispatcher.Invoke(()=> {
   // Tip recording
   Settings.Default.TipText=tip;
   // Text update
   _notify.Text=String.Format("{0} ({1}%)",tip,per);
   this.Title=_notify.Text;

   // Process remaining power level
   Progress(per);
   // args is non-null only for test keys, touch and voice commands; the value 10 reads the
   // percentage and any other value reads the status text. Timer ticks pass null and speak only
   // once the charge reaches 100 percent on power.
   if(null!=args) Readaloud(10==(int)args ? chg : tip);
   else if(100==per && 0<=watts) Readaloud(tip);
  });

 }

 /// <summary>Get battery status</summary>
 string GetStatus(out int per,out int watts) {
  // Initial values
  per=-1;
  // Stays non-negative when the battery is absent, so callers that test 0<=watts never treat that
  // case as discharging.
  watts=40;

  BatteryReport report=Battery.AggregateBattery.GetReport();
  // Leaves per at -1, and AggBattery_ReportUpdated returns on that value without touching the
  // display.
  if(report.Status==Windows.System.Power.BatteryStatus.NotPresent) return String.Empty;

  // Convert battery report Nullable<int32> to double
  watts=Convert.ToInt32(report.ChargeRateInMilliwatts);
  double fully=Convert.ToDouble(report.FullChargeCapacityInMilliwattHours);
  double remains=Convert.ToDouble(report.RemainingCapacityInMilliwattHours);
  // Battery percent remaining
  per=Convert.ToInt32(remains / fully * 100);

  // Charge/discharge
  string ret=Properties.Resources.Calculated;
  if(0<=watts) { // charging or power on
   double diff=fully - remains;  //Capacity left to charge

   // Remaining
   if(0<watts) { // charging
	// diff is in milliwatt-hours and watts in milliwatts, so diff/watts gives hours; for example
	// 20000 mWh left at 10000 mW is 2 h, or 7200 s.
	int sec=Convert.ToInt32(diff / watts * 60 * 60);
	ret=String.Format(Properties.Resources.LifeTime,TimeString(sec));
   }
   // charger connected status
   if(per==100) {
	// At 100 percent the "charge complete" text replaces any time estimate.
	ret=String.Format(Properties.Resources.ChargeOK,per);
   }
  } else { // battery status
   // watts is negative while discharging, so the sign is flipped to keep the result positive; for
   // example 30000 mWh at -15000 mW gives 7200 s.
   int sec=Convert.ToInt32(-(remains / watts * 60) * 60);
   ret=String.Format(Properties.Resources.BatteryTime,TimeString(sec));
  }

  return ret;
 }

 /// <summary>Second conversion time</summary>
 string TimeString(int seconds) {
  // Whole hours include whole days, so 90000 s (25 h) shows as 25 hours 0 minutes. Seconds above
  // int range or below zero are not guarded here.
  TimeSpan ts=new TimeSpan(0,0,seconds);
  int	hours=(int)ts.TotalHours;
  int	minutes=ts.Minutes;
  // Below one hour, only the minutes text is shown.
  if(hours==0) {
   return String.Format(Properties.Resources.Minutes,minutes);
  }
  return String.Format(Properties.Resources.Hours,hours) + " " + String.Format(Properties.Resources.Minutes,minutes);
 }
}
}
