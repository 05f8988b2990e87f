/*
 * Renders a 3D particle effect inside a templated WPF control and spawns particles from a timer,
 * from a circular demo path and from mouse or touch input anywhere in the hosting window.
 * OnApplyTemplate looks up the camera, model group and label template parts, creates the particle
 * system manager and pushes the current property values into it; the property change callbacks
 * forward later changes only once that manager exists. A DispatcherTimer drives OnFrame, which
 * advances the manager by the measured elapsed time, refreshes the frame-rate label and, in demo
 * mode, emits along a circle. Window-level input handlers mark each device as down, convert its
 * position into camera units and call Draw, which fans out through EmitParticle with randomised
 * speed, size, life, angle and spin.
 */
using Microsoft.Surface.Presentation.Input;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Microsoft.Surface.Presentation.Controls;
using SellaNex.Common;

namespace SellaNex.Assets.Controls.Particle
{
    /// <summary>
    /// Each template part is fetched with an "as" cast in OnApplyTemplate, so a template without
    /// one of these parts yields null and the matching work is skipped: camera sizing, the
    /// frame-rate label, or adding particle systems to the model group. TouchDrawByPoint is the
    /// exception, since it reads the camera width directly and needs PART_OrthographicCamera to be
    /// present.
    /// </summary>
    [TemplatePart(Name = "PART_OrthographicCamera", Type = typeof(OrthographicCamera))]
    [TemplatePart(Name = "PART_FrameRateLabel", Type = typeof(Label))]
    [TemplatePart(Name = "PART_Model3DGroup", Type = typeof(Model3DGroup))]
    public class IFWParticleControl : Control, IDisposable
    {
        #region Constantes

        /// <summary>
        /// Key under which each input device carries its own pressed state through SetUserData and
        /// GetUserData, so a move from a mouse or touch is only drawn after that same device went
        /// down over the window.
        /// </summary>
        private static String HAS_BEEN_DOWN_FLAG = "HasBeenDown";

        #endregion
        #region Champs privés

        /// <summary>
        /// Nearest Window ancestor, found on each Loaded; the input handlers are attached to it
        /// rather than to the control, so presses anywhere in the window spawn particles, and it
        /// stays null when the control has no Window ancestor.
        /// </summary>
        protected Window mainWindow;
        private bool IsDisposing;
        /// <summary>
        /// Runs OnFrame on the dispatcher thread; set to null by Dispose.
        /// </summary>
        private DispatcherTimer frameTimer;

        private Point spawnPoint;
        /// <summary>
        /// Spawn position in camera units that Draw passes to every EmitParticle call; written by
        /// TouchDrawByPoint, DemoDrawByPoint and the demo branch of OnFrame.
        /// </summary>
        private Point spawnMousePoint;

        /// <summary>
        /// Seconds between the last two ticks, derived from Environment.TickCount milliseconds, so
        /// its resolution is whole milliseconds.
        /// </summary>
        private Double elapsed;
        /// <summary>
        /// Running sum of elapsed seconds; the demo path uses it directly as an angle in radians.
        /// </summary>
        private Double totalElapsed;

        /// <summary>
        /// Environment.TickCount values in milliseconds; lastTick is reset before the timer starts
        /// so the first frame does not count the time spent before loading.
        /// </summary>
        private int lastTick;
        private int currentTick;
        /// <summary>
        /// Frame-rate bookkeeping: frames counted and seconds accumulated since the last label
        /// update, and the count shown for the most recent full second.
        /// </summary>
        private int frameCount;
        private double frameCountTime;
        private int frameRate;

        private Point DemoModePoint;

        /// <summary>
        /// Particle system manager created in OnApplyTemplate; every change callback and
        /// EmitParticle check it for null so property changes made before the template is applied
        /// are ignored rather than failing.
        /// </summary>
        private IFWParticleSystemManager pm;
        /// <summary>
        /// Template parts looked up in OnApplyTemplate; any of them may be null.
        /// </summary>
        protected Model3DGroup refModel3DGroup;
        protected Label refFrameRateLabel;
        protected OrthographicCamera refOrthographicCamera;

        /// <summary>
        /// Seeded in OnApplyTemplate from this instance's hash code, so different controls created
        /// together get different sequences.
        /// </summary>
        private Random rand;
        #endregion

        #region Dependencie properties

        #region Speed

        public static readonly DependencyProperty SpeedProperty = DependencyProperty.Register("Speed", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(10.0, new PropertyChangedCallback(OnSpeedChanged), new CoerceValueCallback(CoerceSpeed)));

        public double Speed
        {
            get { return (double)GetValue(SpeedProperty); }
            set { SetValue(SpeedProperty, value); }
        }

        private static void OnSpeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.Speed;
            instance.OnSpeedChanged(oldValue, newValue);
        }

        protected virtual void OnSpeedChanged(Double oldSpeed, Double newSpeed)
        {

        }

        private static Object CoerceSpeed(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region SpeedMin

        /// <summary>
        /// Lower bound of the random speed picked per particle in EmitParticle; with the default 10
        /// for both SpeedMin and SpeedMax, GetRandomDouble returns exactly 10.
        /// </summary>
        public static readonly DependencyProperty SpeedMinProperty = DependencyProperty.Register("SpeedMin", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(10.0, new PropertyChangedCallback(OnSpeedMinChanged), new CoerceValueCallback(CoerceSpeedMin)));

        public double SpeedMin
        {
            get { return (double)GetValue(SpeedMinProperty); }
            set { SetValue(SpeedMinProperty, value); }
        }

        private static void OnSpeedMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.SpeedMin;
            instance.OnSpeedMinChanged(oldValue, newValue);
        }

        protected virtual void OnSpeedMinChanged(Double oldSpeedMin, Double newSpeedMin)
        {

        }

        private static Object CoerceSpeedMin(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region SpeedMax

        public static readonly DependencyProperty SpeedMaxProperty = DependencyProperty.Register("SpeedMax", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(10.0, new PropertyChangedCallback(OnSpeedMaxChanged), new CoerceValueCallback(CoerceSpeedMax)));

        public double SpeedMax
        {
            get { return (double)GetValue(SpeedMaxProperty); }
            set { SetValue(SpeedMaxProperty, value); }
        }

        private static void OnSpeedMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.SpeedMax;
            instance.OnSpeedMaxChanged(oldValue, newValue);
        }

        protected virtual void OnSpeedMaxChanged(Double oldSpeedMax, Double newSpeedMax)
        {

        }

        private static Object CoerceSpeedMax(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region Size

        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnSizeChanged), new CoerceValueCallback(CoerceSize)));

        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.Size;
            instance.OnSizeChanged(oldValue, newValue);
        }

        protected virtual void OnSizeChanged(Double oldSize, Double newSize)
        {

        }

        private static Object CoerceSize(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region SizeMin

        /// <summary>
        /// Lower bound of the random particle size; EmitParticle divides both SizeMin and SizeMax
        /// by 15 before drawing, so the default 1 gives a size of about 0.0667.
        /// </summary>
        public static readonly DependencyProperty SizeMinProperty = DependencyProperty.Register("SizeMin", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnSizeMinChanged), new CoerceValueCallback(CoerceSizeMin)));

        public double SizeMin
        {
            get { return (double)GetValue(SizeMinProperty); }
            set { SetValue(SizeMinProperty, value); }
        }

        private static void OnSizeMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.SizeMin;
            instance.OnSizeMinChanged(oldValue, newValue);
        }

        protected virtual void OnSizeMinChanged(Double oldSizeMin, Double newSizeMin)
        {

        }

        private static Object CoerceSizeMin(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region SizeMax

        public static readonly DependencyProperty SizeMaxProperty = DependencyProperty.Register("SizeMax", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(1.0, new PropertyChangedCallback(OnSizeMaxChanged), new CoerceValueCallback(CoerceSizeMax)));

        public double SizeMax
        {
            get { return (double)GetValue(SizeMaxProperty); }
            set { SetValue(SizeMaxProperty, value); }
        }

        private static void OnSizeMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.SizeMax;
            instance.OnSizeMaxChanged(oldValue, newValue);
        }

        protected virtual void OnSizeMaxChanged(Double oldSizeMax, Double newSizeMax)
        {

        }

        private static Object CoerceSizeMax(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region Life

        public static readonly DependencyProperty LifeProperty = DependencyProperty.Register("Life", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(2.5, new PropertyChangedCallback(OnLifeChanged), new CoerceValueCallback(CoerceLife)));

        public double Life
        {
            get { return (double)GetValue(LifeProperty); }
            set { SetValue(LifeProperty, value); }
        }

        private static void OnLifeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.Life;
            instance.OnLifeChanged(oldValue, newValue);
        }

        protected virtual void OnLifeChanged(Double oldLife, Double newLife)
        {

        }

        private static Object CoerceLife(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region LifeMin

        /// <summary>
        /// Lower bound of the random particle lifetime passed to SpawnParticle; equal defaults of
        /// 2.5 give a fixed value.
        /// </summary>
        public static readonly DependencyProperty LifeMinProperty = DependencyProperty.Register("LifeMin", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(2.5, new PropertyChangedCallback(OnLifeMinChanged), new CoerceValueCallback(CoerceLifeMin)));

        public double LifeMin
        {
            get { return (double)GetValue(LifeMinProperty); }
            set { SetValue(LifeMinProperty, value); }
        }

        private static void OnLifeMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.LifeMin;
            instance.OnLifeMinChanged(oldValue, newValue);
        }

        protected virtual void OnLifeMinChanged(Double oldLifeMin, Double newLifeMin)
        {

        }

        private static Object CoerceLifeMin(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region LifeMax

        public static readonly DependencyProperty LifeMaxProperty = DependencyProperty.Register("LifeMax", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(2.5, new PropertyChangedCallback(OnLifeMaxChanged), new CoerceValueCallback(CoerceLifeMax)));

        public double LifeMax
        {
            get { return (double)GetValue(LifeMaxProperty); }
            set { SetValue(LifeMaxProperty, value); }
        }

        private static void OnLifeMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.LifeMax;
            instance.OnLifeMaxChanged(oldValue, newValue);
        }

        protected virtual void OnLifeMaxChanged(Double oldLifeMax, Double newLifeMax)
        {

        }

        private static Object CoerceLifeMax(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region DirectionAngle

        /// <summary>
        /// Centre of the emission cone; EmitParticle draws the angle from DirectionAngle minus half
        /// the ConeAngle up to DirectionAngle plus half, so the defaults of 2.5 and 2.5 give a
        /// range from 1.25 to 3.75.
        /// </summary>
        public static readonly DependencyProperty DirectionAngleProperty = DependencyProperty.Register("DirectionAngle", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(2.5, new PropertyChangedCallback(OnDirectionAngleChanged), new CoerceValueCallback(CoerceDirectionAngle)));

        public double DirectionAngle
        {
            get { return (double)GetValue(DirectionAngleProperty); }
            set { SetValue(DirectionAngleProperty, value); }
        }

        private static void OnDirectionAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.DirectionAngle;
            instance.OnDirectionAngleChanged(oldValue, newValue);
        }

        protected virtual void OnDirectionAngleChanged(Double oldDirectionAngle, Double newDirectionAngle)
        {

        }

        private static Object CoerceDirectionAngle(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region ConeAngle

        /// <summary>
        /// Full width of the emission cone around DirectionAngle; zero makes every particle use
        /// exactly DirectionAngle.
        /// </summary>
        public static readonly DependencyProperty ConeAngleProperty = DependencyProperty.Register("ConeAngle", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(2.5, new PropertyChangedCallback(OnConeAngleChanged), new CoerceValueCallback(CoerceConeAngle)));

        public double ConeAngle
        {
            get { return (double)GetValue(ConeAngleProperty); }
            set { SetValue(ConeAngleProperty, value); }
        }

        private static void OnConeAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.ConeAngle;
            instance.OnConeAngleChanged(oldValue, newValue);
        }

        protected virtual void OnConeAngleChanged(Double oldConeAngle, Double newConeAngle)
        {

        }

        private static Object CoerceConeAngle(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region RotationVelocityMin

        /// <summary>
        /// Lower bound of the random rotation velocity per particle; paired with
        /// RotationVelocityMax through GetRandomDouble.
        /// </summary>
        public static readonly DependencyProperty RotationVelocityMinProperty = DependencyProperty.Register("RotationVelocityMin", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(2.5, new PropertyChangedCallback(OnRotationVelocityMinChanged), new CoerceValueCallback(CoerceRotationVelocityMin)));

        public double RotationVelocityMin
        {
            get { return (double)GetValue(RotationVelocityMinProperty); }
            set { SetValue(RotationVelocityMinProperty, value); }
        }

        private static void OnRotationVelocityMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.RotationVelocityMin;
            instance.OnRotationVelocityMinChanged(oldValue, newValue);
        }

        protected virtual void OnRotationVelocityMinChanged(Double oldRotationVelocityMin, Double newRotationVelocityMin)
        {

        }

        private static Object CoerceRotationVelocityMin(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region RotationVelocityMax

        public static readonly DependencyProperty RotationVelocityMaxProperty = DependencyProperty.Register("RotationVelocityMax", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(2.5, new PropertyChangedCallback(OnRotationVelocityMaxChanged), new CoerceValueCallback(CoerceRotationVelocityMax)));

        public double RotationVelocityMax
        {
            get { return (double)GetValue(RotationVelocityMaxProperty); }
            set { SetValue(RotationVelocityMaxProperty, value); }
        }

        private static void OnRotationVelocityMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.RotationVelocityMax;
            instance.OnRotationVelocityMaxChanged(oldValue, newValue);
        }

        protected virtual void OnRotationVelocityMaxChanged(Double oldRotationVelocityMax, Double newRotationVelocityMax)
        {

        }

        private static Object CoerceRotationVelocityMax(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region Gravity

        /// <summary>
        /// Passed unchanged to every SpawnParticle call as the last argument; default 0.
        /// </summary>
        public static readonly DependencyProperty GravityProperty = DependencyProperty.Register("Gravity", typeof(double), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(0.0, new PropertyChangedCallback(OnGravityChanged), new CoerceValueCallback(CoerceGravity)));

        public double Gravity
        {
            get { return (double)GetValue(GravityProperty); }
            set { SetValue(GravityProperty, value); }
        }

        private static void OnGravityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Double)e.OldValue;
            var newValue = instance.Gravity;
            instance.OnGravityChanged(oldValue, newValue);
        }

        protected virtual void OnGravityChanged(Double oldGravity, Double newGravity)
        {

        }

        private static Object CoerceGravity(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Double)value;
        }

        #endregion
        #region GravityMode

        /// <summary>
        /// Forwarded to the manager on change once it exists; OnApplyTemplate pushes the current
        /// value after creating it, so a value set in XAML still reaches the manager.
        /// </summary>
        public static readonly DependencyProperty GravityModeProperty = DependencyProperty.Register("GravityMode", typeof(Medias.Common.IFWGravityMode), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(Medias.Common.IFWGravityMode.None, new PropertyChangedCallback(OnGravityModeChanged), new CoerceValueCallback(CoerceGravityMode)));

        public Medias.Common.IFWGravityMode GravityMode
        {
            get { return (Medias.Common.IFWGravityMode)GetValue(GravityModeProperty); }
            set { SetValue(GravityModeProperty, value); }
        }

        private static void OnGravityModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Medias.Common.IFWGravityMode)e.OldValue;
            var newValue = instance.GravityMode;
            instance.OnGravityModeChanged(oldValue, newValue);
        }

        /// <summary>
        /// pm is null until OnApplyTemplate, which later applies GravityMode itself, so skipping
        /// the call here loses nothing.
        /// </summary>
        protected virtual void OnGravityModeChanged(Medias.Common.IFWGravityMode oldGravityMode, Medias.Common.IFWGravityMode newGravityMode)
        {
            if (pm != null)
            {
                pm.UpdateGravityMode(newGravityMode);
            }
        }

        private static Object CoerceGravityMode(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Medias.Common.IFWGravityMode)value;
        }

        #endregion
        #region ParticleType

        /// <summary>
        /// Besides being forwarded to the manager, this decides what Draw does when ParticleColors
        /// is null: only Sphere emits there, with a transparent colour.
        /// </summary>
        public static readonly DependencyProperty ParticleTypeProperty = DependencyProperty.Register("ParticleType", typeof(Medias.Common.IFWParticleType), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(Medias.Common.IFWParticleType.Sphere, new PropertyChangedCallback(OnParticleTypeChanged), new CoerceValueCallback(CoerceParticleType)));

        public Medias.Common.IFWParticleType ParticleType
        {
            get { return (Medias.Common.IFWParticleType)GetValue(ParticleTypeProperty); }
            set { SetValue(ParticleTypeProperty, value); }
        }

        private static void OnParticleTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Medias.Common.IFWParticleType)e.OldValue;
            var newValue = instance.ParticleType;
            instance.OnParticleTypeChanged(oldValue, newValue);
        }

        protected virtual void OnParticleTypeChanged(Medias.Common.IFWParticleType oldParticleType, Medias.Common.IFWParticleType newParticleType)
        {
            if (pm != null)
            {
                pm.UpdateParticleType(newParticleType);
            }
        }

        private static Object CoerceParticleType(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Medias.Common.IFWParticleType)value;
        }

        #endregion
        #region ParticleEffect

        /// <summary>
        /// Forwarded to the manager like ParticleType; OnApplyTemplate applies the value current at
        /// template time.
        /// </summary>
        public static readonly DependencyProperty ParticleEffectProperty = DependencyProperty.Register("ParticleEffect", typeof(Medias.Common.IFWParticleEffect), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(Medias.Common.IFWParticleEffect.Diffuse, new PropertyChangedCallback(OnParticleEffectChanged), new CoerceValueCallback(CoerceParticleEffect)));

        public Medias.Common.IFWParticleEffect ParticleEffect
        {
            get { return (Medias.Common.IFWParticleEffect)GetValue(ParticleEffectProperty); }
            set { SetValue(ParticleEffectProperty, value); }
        }

        private static void OnParticleEffectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Medias.Common.IFWParticleEffect)e.OldValue;
            var newValue = instance.ParticleEffect;
            instance.OnParticleEffectChanged(oldValue, newValue);
        }

        protected virtual void OnParticleEffectChanged(Medias.Common.IFWParticleEffect oldParticleEffect, Medias.Common.IFWParticleEffect newParticleEffect)
        {
            if (pm != null)
            {
                pm.UpdateParticleEffect(newParticleEffect);
            }
        }

        private static Object CoerceParticleEffect(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Medias.Common.IFWParticleEffect)value;
        }

        #endregion
        #region Quantity

        /// <summary>
        /// Number of emission rounds per Draw call; each round emits one particle per colour in
        /// ParticleColors, so zero or a negative value makes Draw emit nothing.
        /// </summary>
        public static readonly DependencyProperty QuantityProperty = DependencyProperty.Register("Quantity", typeof(int), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(6, new PropertyChangedCallback(OnQuantityChanged), new CoerceValueCallback(CoerceQuantity)));

        public int Quantity
        {
            get { return (int)GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        private static void OnQuantityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (int)e.OldValue;
            var newValue = instance.Quantity;
            instance.OnQuantityChanged(oldValue, newValue);
        }

        protected virtual void OnQuantityChanged(int oldQuantity, int newQuantity)
        {

        }

        private static Object CoerceQuantity(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (int)value;
        }

        #endregion
        #region IsDemoMode

        /// <summary>
        /// When true, every OnFrame tick moves the spawn point along a circle and calls Draw,
        /// independently of any input; it defaults to true.
        /// </summary>
        public static readonly DependencyProperty IsDemoModeProperty = DependencyProperty.Register("IsDemoMode", typeof(bool), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnIsDemoModeChanged), new CoerceValueCallback(CoerceIsDemoMode)));

        public bool IsDemoMode
        {
            get { return (bool)GetValue(IsDemoModeProperty); }
            set { SetValue(IsDemoModeProperty, value); }
        }

        private static void OnIsDemoModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Boolean)e.OldValue;
            var newValue = instance.IsDemoMode;
            instance.OnIsDemoModeChanged(oldValue, newValue);
        }

        protected virtual void OnIsDemoModeChanged(Boolean oldIsDemoMode, Boolean newIsDemoMode)
        {

        }

        private static Object CoerceIsDemoMode(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Boolean)value;
        }

        #endregion
        #region ActiveTouch

        /// <summary>
        /// When false, presses still mark the device as down but neither down nor move events draw
        /// particles.
        /// </summary>
        public static readonly DependencyProperty ActiveTouchProperty = DependencyProperty.Register("ActiveTouch", typeof(bool), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnActiveTouchChanged), new CoerceValueCallback(CoerceActiveTouch)));

        public bool ActiveTouch
        {
            get { return (bool)GetValue(ActiveTouchProperty); }
            set { SetValue(ActiveTouchProperty, value); }
        }

        private static void OnActiveTouchChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Boolean)e.OldValue;
            var newValue = instance.ActiveTouch;
            instance.OnActiveTouchChanged(oldValue, newValue);
        }

        protected virtual void OnActiveTouchChanged(Boolean oldActiveTouch, Boolean newActiveTouch)
        {

        }

        private static Object CoerceActiveTouch(DependencyObject d, Object value)
        {
            var instance = (IFWParticleControl)d;
            return (Boolean)value;
        }

        #endregion
        #region ParticleImage

        /// <summary>
        /// Registered without a coerce callback and flagged AffectsRender; a change reaches the
        /// manager only after OnApplyTemplate, which also pushes the value current at that time.
        /// </summary>
        public static readonly DependencyProperty ParticleImageProperty = DependencyProperty.Register("ParticleImage", typeof(System.Windows.Media.ImageSource), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnParticleImageChanged)));

        public System.Windows.Media.ImageSource ParticleImage
        {
            get { return (System.Windows.Media.ImageSource)GetValue(ParticleImageProperty); }
            set { SetValue(ParticleImageProperty, value); }
        }

        private static void OnParticleImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (System.Windows.Media.ImageSource)e.OldValue;
            var newValue = instance.ParticleImage;
            instance.OnParticleImageChanged(oldValue, newValue);
        }

        protected virtual void OnParticleImageChanged(System.Windows.Media.ImageSource oldParticleImage, System.Windows.Media.ImageSource newParticleImage)
        {
            if (pm != null)
            {
                pm.UpdateParticleImage(newParticleImage);
            }
        }

        #endregion
        #region ParticleColors

        /// <summary>
        /// Each colour in this collection gets its own particle system in UpdateParticleColors, and
        /// Draw emits one particle per colour per round; null leaves Draw to the transparent Sphere
        /// fallback.
        /// </summary>
        public static readonly DependencyProperty ParticleColorsProperty = DependencyProperty.Register("ParticleColors", typeof(IFWColorCollection), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnParticleColorsChanged)));

        public IFWColorCollection ParticleColors
        {
            get { return (IFWColorCollection)GetValue(ParticleColorsProperty); }
            set { SetValue(ParticleColorsProperty, value); }
        }

        private static void OnParticleColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (IFWColorCollection)e.OldValue;
            var newValue = instance.ParticleColors;
            instance.OnParticleColorsChanged(oldValue, newValue);
        }

        /// <summary>
        /// Calls UpdateParticleColors, which appends a new particle system for every colour of the
        /// current collection to the model group; existing children are not removed here.
        /// </summary>
        protected virtual void OnParticleColorsChanged(IFWColorCollection oldParticleColors, IFWColorCollection newParticleColors)
        {
            if (pm != null)
            {
                UpdateParticleColors();
            }
        }

        #endregion
        #region EnableParticuleOnInput

        /// <summary>
        /// Master switch for the window input handlers: when false, down, move and up are all
        /// ignored, including the up that would clear a device's pressed flag.
        /// </summary>
        public static readonly DependencyProperty EnableParticuleOnInputProperty = DependencyProperty.Register("EnableParticuleOnInput", typeof(bool), typeof(IFWParticleControl),
            new FrameworkPropertyMetadata(true, new PropertyChangedCallback(OnEnableParticuleOnInputChanged)));

        public bool EnableParticuleOnInput
        {
            get { return (bool)GetValue(EnableParticuleOnInputProperty); }
            set { SetValue(EnableParticuleOnInputProperty, value); }
        }

        private static void OnEnableParticuleOnInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = (IFWParticleControl)d;
            var oldValue = (Boolean)e.OldValue;
            var newValue = instance.EnableParticuleOnInput;
            instance.OnEnableParticuleOnInputChanged(oldValue, newValue);
        }

        protected virtual void OnEnableParticuleOnInputChanged(Boolean oldEnableParticuleOnInput, Boolean newEnableParticuleOnInput)
        {

        }

        #endregion

        #endregion

        /// <summary>
        /// Points the default style lookup at this type, so the control's visual tree comes from
        /// the style keyed to IFWParticleControl in the theme resources.
        /// </summary>
        static IFWParticleControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWParticleControl), new FrameworkPropertyMetadata(typeof(IFWParticleControl)));
        }

        /// <summary>
        /// Only wires up the timer and lifecycle events; the manager, template parts and random
        /// generator are created later in OnApplyTemplate.
        /// </summary>
        public IFWParticleControl()
            : base()
        {
            frameTimer = new DispatcherTimer(DispatcherPriority.Normal);
            frameTimer.Tick += new EventHandler(OnFrame);
            // 1/45 of a second, about 22.2 ms per tick; OnFrame measures the real elapsed time
            // instead of assuming this interval.
            frameTimer.Interval = TimeSpan.FromSeconds(1 / 45.0);
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
            SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
        }

        /// <summary>
        /// Returns without effect until OnLoaded has found a Window ancestor.
        /// </summary>
        protected void BindToWindowEvents()
        {
            if (mainWindow == null)
            {
                return;
            }
            // The third argument true asks WPF to call these handlers even for events that another
            // element has already marked handled, so buttons or other controls in the window do
            // not suppress particle spawning.
            mainWindow.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnWindowPreviewMouseDown), true);
            mainWindow.AddHandler(PreviewMouseMoveEvent, new MouseEventHandler(OnWindowPreviewMouseMove), true);
            mainWindow.AddHandler(PreviewMouseUpEvent, new MouseButtonEventHandler(OnWindowPreviewMouseUp), true);
            mainWindow.AddHandler(PreviewTouchDownEvent, new EventHandler<TouchEventArgs>(OnWindowPreviewTouchDown), true);
            mainWindow.AddHandler(PreviewTouchMoveEvent, new EventHandler<TouchEventArgs>(OnWindowPreviewTouchMove), true);
            mainWindow.AddHandler(PreviewTouchUpEvent, new EventHandler<TouchEventArgs>(OnWindowPreviewTouchUp), true);
        }

        /// <summary>
        /// Must run with the same mainWindow that BindToWindowEvents used; OnUnloaded calls it
        /// before mainWindow is replaced on the next load.
        /// </summary>
        protected void UnbindFromWindowEvents()
        {
            if (mainWindow == null)
            {
                return;
            }
            // A fresh delegate is enough to remove a handler because delegates compare equal when
            // they wrap the same method on the same target instance.
            mainWindow.RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnWindowPreviewMouseDown));
            mainWindow.RemoveHandler(PreviewMouseMoveEvent, new MouseEventHandler(OnWindowPreviewMouseMove));
            mainWindow.RemoveHandler(PreviewMouseUpEvent, new MouseButtonEventHandler(OnWindowPreviewMouseUp));
            mainWindow.RemoveHandler(PreviewTouchDownEvent, new EventHandler<TouchEventArgs>(OnWindowPreviewTouchDown));
            mainWindow.RemoveHandler(PreviewTouchMoveEvent, new EventHandler<TouchEventArgs>(OnWindowPreviewTouchMove));
            mainWindow.RemoveHandler(PreviewTouchUpEvent, new EventHandler<TouchEventArgs>(OnWindowPreviewTouchUp));
        }

        /// <summary>
        /// Runs after OnApplyTemplate on first display, and again whenever the control re-enters
        /// the tree after being unloaded.
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Looked up on each load so the handlers attach to whichever window currently hosts
            // the control.
            mainWindow = Helpers.IFWVisualHelper.FindAncestor<Window>(this);
            BindToWindowEvents();
            // The timer is restarted only once the manager exists, because OnFrame calls pm.Update
            // on every tick; resetting lastTick first keeps the time spent unloaded out of the
            // first elapsed value.
            if (frameTimer != null && pm != null)
            {
                lastTick = Environment.TickCount;
                frameTimer.Start();
            }

        }

        /// <summary>
        /// Detaches from the window and stops the timer so an unloaded control neither reacts to
        /// input nor advances particles; OnLoaded restarts both.
        /// </summary>
        protected void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnbindFromWindowEvents();
            if (frameTimer != null)
            {
                frameTimer.Stop();
            }
        }

        /// <summary>
        /// Keeps the camera's visible width proportional to the control width so particle scale
        /// follows the on-screen size.
        /// </summary>
        protected void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (refOrthographicCamera != null)
            {
                // For example, a control 1920 pixels wide shows 128 camera units across and one
                // 960 pixels wide shows 64.
                refOrthographicCamera.Width = ActualWidth * 128 / 1920;
            }
        }

        /// <summary>
        /// Order matters here: the camera is sized, the timer started and lastTick set, then the
        /// manager is created, given a transparent base system, one system per colour, and the
        /// current gravity mode, type, effect and image, because change callbacks made before this
        /// point were skipped while pm was null.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            IsDisposing = false;
            // The "as" casts turn a missing or mistyped part into null instead of throwing.
            refModel3DGroup = GetTemplateChild("PART_Model3DGroup") as Model3DGroup;
            refFrameRateLabel = GetTemplateChild("PART_FrameRateLabel") as Label;
            refOrthographicCamera = GetTemplateChild("PART_OrthographicCamera") as OrthographicCamera;

            if (refOrthographicCamera != null)
            {
                refOrthographicCamera.Width = ActualWidth * 128 / 1920;
            }

            // Started before pm is created, which is only possible because ticks run on this same
            // dispatcher thread and cannot fire until this method returns.
            frameTimer.Start();

            spawnPoint = new Point(0, 0);
            spawnMousePoint = new Point(0, 0);

            lastTick = Environment.TickCount;

            DemoModePoint = new Point(0, 0);

            // A new manager is created on every template application, replacing any previous one.
            pm = new IFWParticleSystemManager();

            if (refModel3DGroup != null)
            {
                // This base system, built with Colors.Transparent, is added even when
                // ParticleColors holds systems of its own; it matches the transparent Sphere
                // particles Draw emits when no colours are set.
                refModel3DGroup.Children.Add(pm.CreateParticleSystem(1000, Colors.Transparent));
            }

            // Must run after pm is assigned because UpdateParticleColors calls
            // pm.CreateParticleSystem.
            UpdateParticleColors();

            pm.UpdateGravityMode(GravityMode);
            pm.UpdateParticleType(ParticleType);
            pm.UpdateParticleEffect(ParticleEffect);
            pm.UpdateParticleImage(ParticleImage);

            // Assigned last, yet still before any tick can reach GetRandomDouble, because the
            // timer only fires after this method returns to the dispatcher.
            rand = new Random(this.GetHashCode());
        }

        /// <summary>
        /// Stops the timer, detaches all window input handlers and the lifecycle events, so after
        /// this call the control no longer animates or reacts to Loaded, Unloaded or SizeChanged.
        /// </summary>
        public void Dispose()
        {
            IsDisposing = true;
            if (frameTimer != null)
            {
                // The handler is removed before stopping so no queued tick can call OnFrame again;
                // the field is then cleared, which OnLoaded and OnUnloaded check for.
                frameTimer.Tick -= new EventHandler(OnFrame);
                frameTimer.Stop();
                frameTimer = null;
            }

            UnbindFromWindowEvents();
            this.Loaded -= new RoutedEventHandler(OnLoaded);
            this.Unloaded -= new RoutedEventHandler(OnUnloaded);
            SizeChanged -= new SizeChangedEventHandler(OnSizeChanged);
        }

        /// <summary>
        /// Converts a position in control pixels into camera units centred on the control, with y
        /// flipped to point up, then emits a full Draw there.
        /// </summary>
        public void TouchDrawByPoint(Point p)
        {
            // Worked example with a 1920 by 1080 control and camera width 128: the camera height
            // is 1080 * 128 / 1920 = 72, so pixel (1440, 270) becomes x = (0.75 - 0.5) * 128 = 32
            // and y = (-0.25 + 0.5) * 72 = 18, and the control centre maps to (0, 0).
            spawnMousePoint = new Point(((p.X / ActualWidth) - 0.5) * refOrthographicCamera.Width, (-(p.Y / ActualHeight) + 0.5) * ((ActualHeight * refOrthographicCamera.Width / ActualWidth)));
            Draw();
        }

        /// <summary>
        /// Takes a point already in camera units, with no pixel conversion, and draws there.
        /// </summary>
        public void DemoDrawByPoint(Point p)
        {
            spawnMousePoint = p;
            Draw();
        }

        /// <summary>
        /// Appends one particle system per colour to the model group; does nothing while the model
        /// group part or the colour collection is null.
        /// </summary>
        public void UpdateParticleColors()
        {
            if (refModel3DGroup != null && ParticleColors != null)
            {
                foreach (IFWColor c in ParticleColors)
                {
                    // Each colour's system is built from its A, R, G and B channels with the same
                    // 1000 argument as the transparent base system.
                    var particleVisual = pm.CreateParticleSystem(1000, Color.FromArgb(c.A, c.R, c.G, c.B));
                    if (particleVisual != null)
                    {
                        refModel3DGroup.Children.Add(particleVisual);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a uniformly distributed value between the two bounds; the lower bound can be
        /// returned but the upper bound only through the equality case.
        /// </summary>
        public double GetRandomDouble(double minimum, double maximum)
        {
            // Equal bounds return that exact value, which is how the equal Min and Max defaults
            // give fixed speed, size and life.
            if (minimum == maximum)
            {
                return maximum;
            }
            // For example, bounds 2 and 6 with NextDouble returning 0.25 give 0.25 * 4 + 2 = 3; if
            // minimum exceeds maximum the factor is negative and the result lies between them from
            // the other side.
            return rand.NextDouble() * (maximum - minimum) + minimum;
        }

        /// <summary>
        /// Draws every random parameter for one particle from its Min and Max properties and hands
        /// them to the manager; does nothing before OnApplyTemplate has created the manager.
        /// </summary>
        public void EmitParticle(Point emitPosition, Color particleColor)
        {
            if (pm != null)
            {
                // Random particle properties
                var speed = GetRandomDouble(SpeedMin, SpeedMax);
                // Sizes are scaled down by 15 here, so a SizeMin of 3 and SizeMax of 6 give a size
                // between 0.2 and 0.4.
                var size = GetRandomDouble(SizeMin / 15, SizeMax / 15);
                var life = GetRandomDouble(LifeMin, LifeMax);
                // The emission angle is spread evenly around DirectionAngle; with DirectionAngle
                // 90 and ConeAngle 30 it falls between 75 and 105.
                var cone = GetRandomDouble(DirectionAngle - (ConeAngle * .5), DirectionAngle + (ConeAngle * .5));
                // A positive angle above 360 is reduced modulo 360, so 370 becomes 10.
                if (cone < -360)
                    cone = cone % 360 - 360;
                else if (cone > 360)
                    cone %= 360;

                var rotationVelocity = GetRandomDouble(RotationVelocityMin, RotationVelocityMax);

                // A new Color is built from the channels of the given colour before it is passed
                // on along with the gravity value.
                pm.SpawnParticle(emitPosition, Color.FromArgb(particleColor.A, particleColor.R, particleColor.G, particleColor.B), speed, size, life, cone, rotationVelocity, Gravity);
            }
        }

        /// <summary>
        /// Emits Quantity rounds at spawnMousePoint, each with one particle per colour, so the
        /// default Quantity of 6 with three colours spawns 18 particles per call.
        /// </summary>
        public void Draw()
        {
            if (Quantity > 0)
            {
                // The loop starts at 1 and includes Quantity, so it runs exactly Quantity times.
                for (int i = 1; i <= Quantity; i++)
                {
                    if (ParticleColors != null)
                    {
                        foreach (IFWColor c in ParticleColors)
                        {
                            EmitParticle(spawnMousePoint, c.ToColor());
                        }
                    }
                    else
                    {
                        // Without colours, particle types other than Sphere emit nothing.
                        if (ParticleType == Medias.Common.IFWParticleType.Sphere)
                            EmitParticle(spawnMousePoint, Colors.Transparent);
                    }
                }
            }
        }

        /// <summary>
        /// Per-tick loop: measures elapsed time, refreshes the frame-rate label about once a
        /// second, advances the manager, then emits along the demo path when demo mode is on.
        /// </summary>
        private void OnFrame(object sender, EventArgs e)
        {
            currentTick = Environment.TickCount;
            // For example, ticks at 10000 and 10022 ms give 0.022 seconds.
            elapsed = (currentTick - lastTick) / 1000.0;
            totalElapsed += elapsed;
            lastTick = currentTick;

            frameCount++;
            frameCountTime += elapsed;
            // Subtracting 1.0 rather than resetting to zero carries the overshoot into the next
            // second, so 1.015 accumulated seconds leave 0.015 toward the next update.
            if (frameCountTime >= 1.0)
            {
                frameCountTime -= 1.0;
                frameRate = frameCount;
                frameCount = 0;

                // pm is dereferenced here and in pm.Update below. The timer starts in
                // OnApplyTemplate, just before pm is created, or in OnLoaded once pm exists, and
                // both run on the dispatcher thread, so pm is set by the first tick.
                if (refFrameRateLabel != null)
                    refFrameRateLabel.Content = "FPS: " + frameRate.ToString() + "  Particles: " + pm.ActiveParticleCount.ToString();
            }

            // The manager advances by the measured elapsed time converted to single precision, so
            // particle motion follows real time even if ticks arrive late.
            pm.Update((Single)elapsed);

            if (IsDemoMode)
            {
                // totalElapsed is used as the angle in radians, so the demo point completes a
                // circle about every 6.28 seconds.
                var x = Math.Cos(totalElapsed);
                var y = Math.Sin(totalElapsed);
                // Sine feeds x and cosine feeds y, so the point starts at (0, 32), directly above
                // the centre at radius 32 camera units, and moves clockwise as x grows from zero.
                spawnMousePoint = new Point(y * 32, x * 32);
                Draw();
            }
        }

        /// <summary>
        /// The three mouse handlers only forward to the shared device methods, which accept any
        /// InputEventArgs, so mouse and touch follow the same down, move and up logic.
        /// </summary>
        protected void OnWindowPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OnWindowInputDeviceDown(e);
        }

        protected void OnWindowPreviewMouseMove(object sender, MouseEventArgs e)
        {
            OnWindowInputDeviceMove(e);
        }

        protected void OnWindowPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnWindowInputDeviceUp(e);
        }

        /// <summary>
        /// Touch handlers mirror the mouse ones; each touch device carries its own pressed flag, so
        /// several fingers can draw at once.
        /// </summary>
        protected void OnWindowPreviewTouchDown(object sender, TouchEventArgs e)
        {
            OnWindowInputDeviceDown(e);
        }

        protected void OnWindowPreviewTouchMove(object sender, TouchEventArgs e)
        {
            OnWindowInputDeviceMove(e);
        }

        protected void OnWindowPreviewTouchUp(object sender, TouchEventArgs e)
        {
            OnWindowInputDeviceUp(e);
        }

        /// <summary>
        /// Marks the device as pressed and, when ActiveTouch is on, emits at its position; ignored
        /// entirely while EnableParticuleOnInput is false.
        /// </summary>
        protected virtual void OnWindowInputDeviceDown(InputEventArgs e)
        {
            if (!EnableParticuleOnInput)
                return;

            // Set before the ActiveTouch check, so a later move still sees the device as pressed
            // even if drawing was off at the moment of the press.
            e.Device.SetUserData(HAS_BEEN_DOWN_FLAG, true);

            if (ActiveTouch)
            {
                // Position is taken relative to this control, in pixels, which is the space
                // TouchDrawByPoint expects.
                Point pos = TouchExtensions.GetPosition(e.Device, this);
                TouchDrawByPoint(pos);
            }
        }

        /// <summary>
        /// Draws only for a device whose flag is present and true, so hover movement of a mouse
        /// that was never pressed over the window produces no particles.
        /// </summary>
        protected virtual void OnWindowInputDeviceMove(InputEventArgs e)
        {
            if (!EnableParticuleOnInput)
                return;

            // A device never pressed since the handlers were attached has no entry and returns
            // null here.
            var touched = e.Device.GetUserData(HAS_BEEN_DOWN_FLAG);
            if (touched == null)
                return;

            // The type check guards the unboxing cast in case another value was stored under the
            // same key.
            if (touched is bool)
            {
                bool reallyTouched = (bool)touched;

                if (reallyTouched && ActiveTouch)
                {
                    Point pos = TouchExtensions.GetPosition(e.Device, this);
                    TouchDrawByPoint(pos);
                }
            }
        }

        /// <summary>
        /// Clears the pressed flag so later moves stop drawing; a device without the flag is left
        /// untouched and no particles are emitted on release.
        /// </summary>
        protected virtual void OnWindowInputDeviceUp(InputEventArgs e)
        {
            if (!EnableParticuleOnInput)
                return;

            var touched = e.Device.GetUserData(HAS_BEEN_DOWN_FLAG);
            if (touched == null)
                return;

            // The flag is set to false rather than removed, so the device keeps an entry and later
            // moves reach the type check before stopping.
            e.Device.SetUserData(HAS_BEEN_DOWN_FLAG, false);
        }
    }
}
