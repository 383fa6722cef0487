/*
 * Draws a horizontal progress bar from three images, where the width of the centre image tracks a
 * percentage. Type picks the image set, Percent sets the width at once, and PercentWithAnimation
 * grows the width over one second; both keep the accepted value in CurrentPercent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace DorveDex.Pages.UserControls
{
    /// <summary>
    /// Interaction logic for ProgressBarUserControl.xaml
    /// </summary>
    public partial class ProgressBarUserControl : UserControl
    {
        public ProgressBarUserControl()
        {   
            this.InitializeComponent();
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Backing value of Type. A value of 0 selects the uploaded images and 1 the converted
        /// ones; any other value is stored without changing the images.
        /// </summary>
        private int CurrentType;
        public int Type
        {
            get
            {
                return CurrentType;
            }
            set
            {
                CurrentType = value;
                if (value == 0)
                {
                    CircleLeft.Source = new BitmapImage(new Uri("/Images/background_progressbar_uploaded_left.png", UriKind.Relative));
                    Center.Source = new BitmapImage(new Uri("/Images/background_progressbar_uploaded_center.png", UriKind.Relative));
                    CircleRight.Source = new BitmapImage(new Uri("/Images/background_progressbar_uploaded_right.png", UriKind.Relative));
                }
                else if (value == 1)
                {
                    CircleLeft.Source = new BitmapImage(new Uri("/Images/background_progressbar_converted_left.png", UriKind.Relative));
                    Center.Source = new BitmapImage(new Uri("/Images/background_progressbar_converted_center.png", UriKind.Relative));
                    CircleRight.Source = new BitmapImage(new Uri("/Images/background_progressbar_converted_right.png", UriKind.Relative));
                }
            }
        }

 
        /// <summary>
        /// The last accepted percentage, which becomes 0 after an out-of-range set.
        /// </summary>
        public int CurrentPercent { get; set; }
        public int Percent
        {
            get
            {
                return CurrentPercent;
            }
            set
            {
                // Removes a finished animation, which would otherwise keep holding the width.
                Center.BeginAnimation(WidthProperty, null);
                if (value > 0 && value <= 100)
                {
                    // Integer math maps 1 to 100 onto a width of up to 556, truncating; for
                    // example, 50 gives 278 and 33 gives 183.
                    Center.Width = value * 556 / 100;
                    CurrentPercent = value;
                }
                else
                {
                    // Zero, negative values and values over 100 all empty the bar.
                    Center.Width = 0;
                    CurrentPercent = 0;
                }
            }
        }

        public int PercentWithAnimation
        {
            get
            {
                return CurrentPercent;
            }
            set
            {
                if (value > 0 && value <= 100)
                {
                    // The storyboard targets Center by name, so Begin(this) resolves that name in
                    // this control's name scope.
                    Storyboard storyboard = new Storyboard();
                    DoubleAnimation widthAnimation = new DoubleAnimation();
                    // The animation starts from the current width, so the bar moves on from where
                    // it is; for example, going from 278 to a value of 75 animates to 417.
                    widthAnimation.From = Center.Width ;
                    widthAnimation.To = value * 556 / 100;
                    widthAnimation.Duration = new Duration(TimeSpan.FromSeconds(1.0));
                    widthAnimation.AutoReverse = false;
                    storyboard.Children.Add(widthAnimation);
                    Storyboard.SetTargetName(widthAnimation, Center.Name);
                    Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));
                    storyboard.Begin(this);
                    // CurrentPercent changes at once, before the animation finishes.
                    CurrentPercent = value;
                }
                else
                {
                    // Any running animation is detached first, so that the width set next takes
                    // effect.
                    Center.BeginAnimation(WidthProperty, null);
                    Center.Width = 0;
                    CurrentPercent = 0;
                }
            }
        }
    }
}
