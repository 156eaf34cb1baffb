/*
 * A WPF control that spins itself while its IsRotate property is true. The constructor gives it a
 * centered RotateTransform and a storyboard that turns the transform's angle from 0 to 360 degrees
 * every 1.2 seconds, repeating forever. Changing IsRotate runs the static callback, which starts
 * or stops that storyboard through the instance. _isRotating records which of those two states was
 * set last. ImageSource is a plain dependency property whose change callback does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SulsimConverterGUI
{
    /// <summary>
    /// Example:
    ///    <converter:RotateButtonCtrl ImageSource="/Images/circular_processing_icon.png" IsRotate="true" Width="32" Height="32" />
    /// </summary>
    public class RotateButtonCtrl : Control
    {
        private System.Windows.Media.Animation.Storyboard _storyboard;
        /// <summary>
        /// True between a Start call and the following Stop; IsRotateChanged reads it so that a
        /// storyboard already running is not begun again.
        /// </summary>
        private bool _isRotating;

        public static readonly DependencyProperty ImageSourceProperty;
        public static readonly DependencyProperty IsRotateProperty;

        static RotateButtonCtrl()
        {
            ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(RotateButtonCtrl),
                new PropertyMetadata(default(ImageSource), ImageSourcePropertyChanged));

            IsRotateProperty = DependencyProperty.Register("IsRotate", typeof(bool), typeof(RotateButtonCtrl),
                new PropertyMetadata(false, IsRotatePropertyChanged));

            // Makes WPF look up the default style keyed by this type instead of the base
            // Control's, so the control gets its own template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RotateButtonCtrl),
                new FrameworkPropertyMetadata(typeof(RotateButtonCtrl)));
        }

        public RotateButtonCtrl()
        {
            var rotateTransform = new RotateTransform();
            rotateTransform.CenterX = 0;
            rotateTransform.CenterY = 0;

            this.RenderTransform = rotateTransform;
            // RenderTransformOrigin (0.5, 0.5) puts the pivot at the middle of the control; with
            // CenterX and CenterY at 0, no extra offset is added, so the control turns about its
            // center.
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            
            var doubleAnimation = new System.Windows.Media.Animation.DoubleAnimation(0, 360,
                new Duration(TimeSpan.FromSeconds(1.2)));
            _storyboard = new System.Windows.Media.Animation.Storyboard();
            
            doubleAnimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            // The storyboard turns the transform's angle, and IsRotate starts and stops it.
            System.Windows.Media.Animation.Storyboard.SetTarget(doubleAnimation, this);
            // The path "(0).(1)" indexes into the two properties passed after it, RenderTransform
            // and then Angle, so the animation drives the RotateTransform set above.
            System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimation,
                new PropertyPath("(0).(1)", RenderTransformProperty, RotateTransform.AngleProperty));
            _storyboard.Children.Add(doubleAnimation);
        }

        private void Start()
        {
            _storyboard.Begin();
            _isRotating = true;
        }

        private void Stop()
        {
            _storyboard.Stop();
            _isRotating = false;
        }

        /// <summary>
        /// Runs after each IsRotate change. A true value with no rotation running starts the
        /// storyboard; any other case stops it, so switching to false halts the spin.
        /// </summary>
        private void IsRotateChanged()
        {
            if (this.IsRotate && !_isRotating)
                Start();
            else
                Stop();
        }

        private static void ImageSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        private static void IsRotatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance is recovered from d before its state is
            // changed.
            var obj = d as RotateButtonCtrl;
            if (obj != null && e.OldValue != e.NewValue)
                obj.IsRotateChanged();
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public bool IsRotate
        {
            get { return (bool)GetValue(IsRotateProperty); }
            set { SetValue(IsRotateProperty, value); }
        }
    }
}
