using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using BatteryCapa.Properties;

namespace BatteryCapa {
///<summary>Battery level drawn as a wave in a circle</summary>
public partial class WaveProgress : UserControl {
 ///<summary>Drawing size, body centre and body radius</summary>
 const double Size=200, Center=100, Body=88;
 ///<summary>Ring stroke thickness, ray turn per step (degrees), closing time (ms)</summary>
 const double RingThick=6, RayStep=3, CloseTime=800;

 ///<summary>Step timer</summary>
 DispatcherTimer _timer=new DispatcherTimer();
 double _min=0, _max=100, _progress=0;
 double _radius=15, _rate=2;
 int _interval=25;
 Color _waveColor, _ringColor, _textColor;
 bool _waveBoard, _ringBoard, _charging, _attention;
 ///<summary>Wave moving, closing animation, window minimized</summary>
 bool _moving=false, _closing=false, _minimized=false;
 ///<summary>Wave phase in pixels</summary>
 double _phase=0;
 ///<summary>Shown part of the level, 1 to 0 while closing</summary>
 double _drain=1;
 ///<summary>Closing animation start (ms)</summary>
 long _closeStart;

 public WaveProgress() {
  InitializeComponent();
  _waveColor=Settings.Default.WaveColor;
  _ringColor=Settings.Default.RingColor;
  _textColor=Settings.Default.TextColor;
  _waveBoard=Settings.Default.WaveBoard;
  _ringBoard=Settings.Default.RingBoard;

  _timer.Interval=TimeSpan.FromMilliseconds(_interval);
  _timer.Tick+=Step;
  Paint();
 }

 #region Properties
 ///<summary>Lower end of Progress</summary>
 public double MinVal { get{ return _min; } set{ _min=value; Paint(); } }
 ///<summary>Upper end of Progress</summary>
 public double MaxVal { get{ return _max; } set{ _max=value; Paint(); } }
 ///<summary>Level shown, clamped to MinVal..MaxVal</summary>
 public double Progress { get{ return _progress; } set{ _progress=value; Paint(); } }
 ///<summary>Fill colour</summary>
 public Color WaveColor { get{ return _waveColor; } set{ _waveColor=value; Paint(); } }
 ///<summary>Ring colour</summary>
 public Color RingColor { get{ return _ringColor; } set{ _ringColor=value; Paint(); } }
 ///<summary>Text colour</summary>
 public Color TextColor { get{ return _textColor; } set{ _textColor=value; Paint(); } }
 ///<summary>Wave amplitude in pixels</summary>
 public double Radius { get{ return _radius; } set{ _radius=Math.Max(0,value); Draw(); } }
 ///<summary>Wave movement per step in pixels</summary>
 public double Rate { get{ return _rate; } set{ _rate=value; } }
 ///<summary>Milliseconds between steps</summary>
 public int Interval {
  get{ return _interval; }
  set{ _interval=Math.Max(1,value); _timer.Interval=TimeSpan.FromMilliseconds(_interval); }
 }
 ///<summary>Wavy surface on, flat off</summary>
 public bool WaveBoard { get{ return _waveBoard; } set{ _waveBoard=value; Paint(); } }
 ///<summary>Ring shown while charging</summary>
 public bool RingBoard { get{ return _ringBoard; } set{ _ringBoard=value; Paint(); } }
 ///<summary>Charging state, the ring shows only then</summary>
 public bool Charging { get{ return _charging; } set{ _charging=value; Paint(); } }
 ///<summary>Attention ray</summary>
 public bool Attention { get{ return _attention; } set{ _attention=value; Paint(); UpdateTimer(); } }
 #endregion

 ///<summary>Start the wave (true) or run the fill down to empty (false)</summary>
 public void Animation(bool on) {
  if(on) {
   _moving=true;
   _closing=false;
   _drain=1;
  } else {
   _moving=false;
   _closing=true;
   _closeStart=Environment.TickCount64;
  }
  UpdateTimer();
 }

 ///<summary>Steps stop while minimized and go on after restore</summary>
 public void Minimize(bool minimized) {
  _minimized=minimized;
  UpdateTimer();
 }

 ///<summary>Run the timer only when something moves and the window is shown</summary>
 void UpdateTimer() {
  bool run=!_minimized && (_closing ? 0<_drain : (_moving || _attention));
  if(run && !_timer.IsEnabled) _timer.Start();
  else if(!run && _timer.IsEnabled) _timer.Stop();
 }

 ///<summary>Timer step</summary>
 void Step(object sender,EventArgs e) {
  if(_moving || _closing) {
   _phase=(_phase + _rate) % Size;
   // Dash pattern is 2 thicknesses long
   ring.StrokeDashOffset=(ring.StrokeDashOffset - _rate / RingThick) % 2;
  }
  if(_attention) turn.Angle=(turn.Angle + RayStep) % 360;
  if(_closing) {
   _drain=Math.Max(0,1 - (Environment.TickCount64 - _closeStart) / CloseTime);
   if(0==_drain) UpdateTimer();
  }
  Draw();
 }

 ///<summary>Colours, text and shown parts</summary>
 void Paint() {
  fill.Fill=new SolidColorBrush(_waveColor);
  ray.Fill=new SolidColorBrush(Color.FromArgb(0x90,_waveColor.R,_waveColor.G,_waveColor.B));
  ring.Stroke=new SolidColorBrush(_ringColor);
  text.Foreground=new SolidColorBrush(_textColor);
  text.Text=String.Format("{0}%",(int)_progress);
  ring.Visibility=(_charging && _ringBoard) ? Visibility.Visible : Visibility.Collapsed;
  ray.Visibility=_attention ? Visibility.Visible : Visibility.Collapsed;
  Draw();
 }

 ///<summary>Fill geometry: the surface at the level's height, closed down to the bottom</summary>
 void Draw() {
  double range=_max - _min;
  double level=0<range ? (Math.Min(Math.Max(_progress,_min),_max) - _min) / range : 0;
  level*=_drain;
  double amp=_waveBoard ? _radius : 0;
  // Empty puts the crests at the body bottom, full puts the troughs at the body top
  double y=Center + Body + amp - level * (2 * Body + 2 * amp);

  StreamGeometry geo=new StreamGeometry();
  using(StreamGeometryContext ctx=geo.Open()) {
   ctx.BeginFigure(new Point(0,Size + 2 * amp),true,true);
   for(double x=0;x<=Size;x+=4)
    ctx.LineTo(new Point(x,y + amp * Math.Sin((x + _phase) * 2 * Math.PI / Size)),true,false);
   ctx.LineTo(new Point(Size,Size + 2 * amp),true,false);
  }
  geo.Freeze();
  fill.Data=geo;
 }
}
}
