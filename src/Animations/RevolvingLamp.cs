/*
 * A WPF control that cycles through a comma-separated list of words while running, adding zero to
 * three dots to each word in turn, and can slide a colored band across its width. A
 * DispatcherTimer drives the text. UpdateTimerStatus enables the timer only while the control is
 * loaded and IsRunning is true, and Timer_Tick writes each frame into the read-only
 * ComputedDisplayText property. A Storyboard animates ComputedBandMargin separately.
 * UpdateStoryboardForMovingBand starts or stops it whenever the band flag, load state, visibility
 * or size changes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SulsimConverterGUI.Animations
{
    public class RevolvingLamp : Control
    {
        /// <summary>
        /// Keys for the two read-only properties; only code holding them can set the values, which
        /// is why the private setters of ComputedDisplayText and ThreeDotsVisibility go through
        /// these keys.
        /// </summary>
        private static readonly DependencyPropertyKey ComputedDisplayTextPropertyKey;
        private static readonly DependencyPropertyKey ThreeDotsVisibilityPropertyKey;

        #region Dependency properties and delegates

        /// <summary>
        /// Comma-separated words to cycle; any change goes through OnRevolvingTextChanged, which
        /// re-evaluates the timer and resets the displayed text to the whole raw string.
        /// </summary>
        public static readonly DependencyProperty RevolvingTextProperty = DependencyProperty.Register("RevolvingText", typeof(String), typeof(RevolvingLamp),
            new FrameworkPropertyMetadata(OnRevolvingTextPropertyChanged));

        public static readonly DependencyProperty ComputedDisplayTextProperty;

        /// <summary>
        /// Defaults to true, so a loaded control with text starts ticking without the caller
        /// setting this.
        /// </summary>
        public static readonly DependencyProperty IsRunningProperty = DependencyProperty.Register("IsRunning", typeof(Boolean), typeof(RevolvingLamp),
            new FrameworkPropertyMetadata(true, OnIsRunningPropertyChanged));

        public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(RevolvingLamp));

        /// <summary>
        /// Left margin animated by the moving band; the -6 default equals the animation's From
        /// value, so the margin matches the sweep's starting point whenever the storyboard is
        /// stopped.
        /// </summary>
        public static readonly DependencyProperty ComputedBandMarginProperty = DependencyProperty.Register("ComputedBandMargin", typeof(Thickness), typeof(RevolvingLamp),
            new FrameworkPropertyMetadata(new Thickness(-6.0, 0.0, 0.0, 0.0)));

        /// <summary>
        /// Toggling this immediately starts or stops the band, subject to the load and visibility
        /// checks.
        /// </summary>
        public static readonly DependencyProperty UseMovingColorBandProperty = DependencyProperty.Register("UseMovingColorBand", typeof(Boolean), typeof(RevolvingLamp),
            new FrameworkPropertyMetadata(false, OnUseMovingColorBandPropertyChanged));

        public static readonly DependencyProperty MovingBandBrushProperty = DependencyProperty.Register("MovingBandBrush", typeof(Brush), typeof(RevolvingLamp));

        /// <summary>
        /// Visible only while RevolvingText is null or empty; set in UpdateTimerStatus.
        /// </summary>
        public static readonly DependencyProperty ThreeDotsVisibilityProperty;

        /// <summary>
        /// Each static metadata callback casts the sender and forwards to an instance method that
        /// does the actual work.
        /// </summary>
        private static void OnIsRunningPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as RevolvingLamp;

            ctrl.OnIsRunningChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private static void OnRevolvingTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as RevolvingLamp;

            ctrl.OnRevolvingTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static void OnUseMovingColorBandPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as RevolvingLamp;

            ctrl.UpdateStoryboardForMovingBand();
        }

        #endregion

        #region Properties

        public String RevolvingText
        {
            get { return (String)GetValue(RevolvingTextProperty); }
            set { SetValue(RevolvingTextProperty, value); }
        }

        public string ComputedDisplayText
        {
            get { return (string)GetValue(ComputedDisplayTextProperty); }
            private set { SetValue(ComputedDisplayTextPropertyKey, value); }
        }

        public Boolean IsRunning
        {
            get { return (Boolean)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public Thickness ComputedBandMargin
        {
            get { return (Thickness)GetValue(ComputedBandMarginProperty); }
            private set { SetValue(ComputedBandMarginProperty, value); }
        }

        public Boolean UseMovingColorBand
        {
            get { return (Boolean)GetValue(UseMovingColorBandProperty); }
            set { SetValue(UseMovingColorBandProperty, value); }
        }

        public Brush MovingBandBrush
        {
            get { return (Brush)GetValue(MovingBandBrushProperty); }
            set { SetValue(MovingBandBrushProperty, value); }
        }

        public Visibility ThreeDotsVisibility
        {
            get { return (Visibility)GetValue(ThreeDotsVisibilityProperty); }
            private set { SetValue(ThreeDotsVisibilityPropertyKey, value); }
        }

        #endregion

        #region Field

        /// <summary>
        /// 300 ms interval, created disabled and tied to this control's Dispatcher, so ticks run on
        /// the UI thread.
        /// </summary>
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Created lazily on the first start and reused afterwards.
        /// </summary>
        private Storyboard _movingBandStoryboard;
        /// <summary>
        /// Counts frames across all words and dots; starting at -1 makes the first tick produce
        /// frame 0.
        /// </summary>
        private int _currentIndex = -1;

        #endregion

        #region Methods

        /// <summary>
        /// The field initializers above run before this body; the read-only registrations here then
        /// publish the public identifiers from their keys.
        /// </summary>
        static RevolvingLamp()
        {
            ComputedDisplayTextPropertyKey = DependencyProperty.RegisterReadOnly(nameof(ComputedDisplayText),
                typeof(String), typeof(RevolvingLamp), null);

            ThreeDotsVisibilityPropertyKey = DependencyProperty.RegisterReadOnly(nameof(ThreeDotsVisibility),
                typeof(Visibility), typeof(RevolvingLamp), null);

            ComputedDisplayTextProperty = ComputedDisplayTextPropertyKey.DependencyProperty;

            ThreeDotsVisibilityProperty = ThreeDotsVisibilityPropertyKey.DependencyProperty;

            //Setup default style and template using dependency property [DefaultStyleKeyProperty]. Otherwise xaml file wouldn't be take effect.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RevolvingLamp),
                new FrameworkPropertyMetadata(typeof(RevolvingLamp)));

        }

        /// <summary>
        /// Loaded, Unloaded and visibility changes all feed the same update methods, so timer and
        /// animation follow the control's presence on screen.
        /// </summary>
        public RevolvingLamp()
        {
            _timer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 300),
                DispatcherPriority.Normal, this.Timer_Tick,
                Dispatcher)
            {
                IsEnabled = false
            };

            this.Loaded += RevolvingLamp_Loaded;
            this.Unloaded += RevolvingLamp_Unloaded;
            this.IsVisibleChanged += RevolvingLamp_IsVisibleChanged;
        }

        private void RevolvingLamp_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.UpdateStoryboardForMovingBand();
        }

        private void RevolvingLamp_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateTimerStatus();
            this.UpdateStoryboardForMovingBand();
        }

        private void RevolvingLamp_Unloaded(object sender, RoutedEventArgs e)
        {
            // IsLoaded is already false during Unloaded, so the timer is disabled and the band
            // stopped.
            this.UpdateTimerStatus();
            this.UpdateStoryboardForMovingBand();
        }

        /// <summary>
        /// The band's end point depends on ActualWidth, so a resize restarts the storyboard with
        /// the new width.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            this.UpdateStoryboardForMovingBand();

            base.OnRenderSizeChanged(sizeInfo);
        }

        private void Timer_Tick(Object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(this.RevolvingText))
                return;

            var textArray = this.RevolvingText.Split(',');

            if (textArray.Length == 0)
                return;

            // With RevolvingText "A,B" the cycle has 2 × 4 = 8 frames: index 0 shows "A", 3 shows
            // "A...", 5 shows "B.", and after 7 the next tick wraps to 0. The modulo also pulls a
            // stale index back into range after the list shrinks, e.g. index 10 with one word
            // becomes 11 % 4 = 3, showing that word with three dots.
            this._currentIndex++;
            this._currentIndex %= textArray.Length * 4;

            // Each word occupies four consecutive frames: the quotient picks the word, the
            // remainder the dot count from 0 to 3.
            var wordIndex = this._currentIndex / 4;
            var dotIndex = this._currentIndex % 4;

            var sb = new StringBuilder();
            sb.Append(textArray[wordIndex]);
            sb.Append('.', dotIndex);

            this.ComputedDisplayText = sb.ToString();
        }

        /// <summary>
        /// Overrides must call this base method, otherwise the timer no longer follows IsRunning.
        /// </summary>
        protected virtual void OnIsRunningChanged(Boolean oldValue, Boolean newValue)
        {
            this.UpdateTimerStatus();
        }

        private void OnRevolvingTextChanged(String oldValue, String newValue)
        {
            this.UpdateTimerStatus();
        }

        /// <summary>
        /// Called on load, unload, IsRunning and text changes. Besides toggling the timer it resets
        /// ComputedDisplayText to the whole RevolvingText, commas included, until the next tick
        /// replaces it; _currentIndex is left as is, so the cycle resumes where it stopped.
        /// </summary>
        private void UpdateTimerStatus()
        {
            this._timer.IsEnabled = this.IsLoaded && this.IsRunning;

            if (String.IsNullOrEmpty(this.RevolvingText))
            {
                this.ComputedDisplayText = null;
            }
            else
            {
                this.ComputedDisplayText = this.RevolvingText;
            }

            this.ThreeDotsVisibility =
                String.IsNullOrEmpty(this.RevolvingText)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void UpdateStoryboardForMovingBand()
        {
            // All three conditions must hold; otherwise the storyboard is stopped, so an unloaded
            // or hidden control leaves no animation running.
            if (this.UseMovingColorBand && this.IsLoaded && this.IsVisible)
            {
                this.StartStoryboard();
            }
            else
            {
                this.EndStoryboard();
            }
        }

        private void StartStoryboard()
        {
            if (this._movingBandStoryboard == null)
            {
                // Sweeps the left margin from -6 to the current ActualWidth once per second,
                // repeating forever.
                var da = new ThicknessAnimation()
                {
                    From = new Thickness(-6.0, 0.0, 0.0, 0.0),
                    To = new Thickness(this.ActualWidth, 0, 0, 0),
                    RepeatBehavior = RepeatBehavior.Forever,
                    Duration = new Duration(TimeSpan.FromSeconds(1))

                };

                // Targets this control's own ComputedBandMargin, so no named element is needed.
                Storyboard.SetTarget(da, this);
                Storyboard.SetTargetProperty(da, new
                    PropertyPath(RevolvingLamp.ComputedBandMarginProperty));

                this._movingBandStoryboard = new Storyboard();
                this._movingBandStoryboard.Children.Add(da);
            }
            else
            {
                // The To value of ThicknessAnimation in the storyboard will be changed here!!
                if (this._movingBandStoryboard.Children.FirstOrDefault() is ThicknessAnimation ta)
                {
                    ta.To = new Thickness(this.ActualWidth, 0, 0, 0);
                }
            }

            // Calling Begin again restarts the storyboard, so an updated To value applies from the
            // start of the next sweep.
            this._movingBandStoryboard.Begin();
        }

        private void EndStoryboard()
        {
            // Stopping removes the animated value, so ComputedBandMargin falls back to its base
            // value; before the first start this does nothing.
            if (this._movingBandStoryboard != null)
                this._movingBandStoryboard.Stop();
        }

        #endregion
    }
}
