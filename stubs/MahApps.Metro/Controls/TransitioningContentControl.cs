// Stands in for MahApps.Metro's TransitioningContentControl: content that slides in when it changes.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Shows new content at once (Normal), or sliding in from the right (Left) or from the left
    /// (Right) inside its own bounds.
    /// </summary>
    public class TransitioningContentControl : ContentControl
    {
        public static readonly DependencyProperty TransitionProperty = DependencyProperty.Register(nameof(Transition), typeof(TransitionType), typeof(TransitioningContentControl), new PropertyMetadata(TransitionType.Normal));

        static TransitioningContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TransitioningContentControl), new FrameworkPropertyMetadata(typeof(TransitioningContentControl)));
        }

        public TransitionType Transition
        {
            get { return (TransitionType)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (Transition == TransitionType.Normal || !(GetTemplateChild("PART_Presenter") is ContentPresenter presenter)) {
                return;
            }
            var slide = new TranslateTransform();
            presenter.RenderTransform = slide;
            slide.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(Transition == TransitionType.Left ? ActualWidth : -ActualWidth, 0, TimeSpan.FromMilliseconds(250)) {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });
        }
    }

    public enum TransitionType
    {
        Normal,
        Left,
        Right
    }
}
