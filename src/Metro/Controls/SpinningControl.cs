/*
 * Content control that spins its content while visible. When it becomes visible it gives UIElement
 * content a fresh RotateTransform centred on the element and starts the shared animation, turning
 * 0 to 360 degrees every 1.5 seconds forever; when hidden it drops the transform, which stops the
 * visible rotation. Content that is not a UIElement is left alone.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TelteRo.Metro.Controls
{
    public class SpinningControl : ContentControl
    {
        public DoubleAnimation RotateAnimation
        {
            get {
                return rotateAnimation.IfDefined(
                    (a) => a,
                    () => rotateAnimation = CreateRotateAnimation());
            }
        }

        static SpinningControl()
        {
            // Tells WPF to look up the default template by this type rather than ContentControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpinningControl),
                new FrameworkPropertyMetadata(typeof(SpinningControl)));
        }

        public SpinningControl()
        {
            IsVisibleChanged += OnIsVisibleChanged;
        }

        private DoubleAnimation CreateRotateAnimation()
        {
            DoubleAnimation animation = new DoubleAnimation(0, 360, 1500.Milliseconds());
            animation.RepeatBehavior = RepeatBehavior.Forever;
            return animation;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            bool visible = (bool)dependencyPropertyChangedEventArgs.NewValue;

            UIElement targetElemnt = Content as UIElement;
            if (targetElemnt == null) return;

            if (visible)
            {
                // A new transform on each show restarts the turn from 0 degrees.
                RotateTransform rotateTranform = new RotateTransform();
                targetElemnt.RenderTransform = rotateTranform;
                targetElemnt.RenderTransformOrigin = new Point(0.5, 0.5);
                rotateTranform.BeginAnimation(RotateTransform.AngleProperty, RotateAnimation);
            }
            else
            {
                targetElemnt.RenderTransform = null;
            }
        }

        private DoubleAnimation rotateAnimation;
    }
}
