/*
 * Defines a Button subclass whose look comes entirely from a style keyed to its own type; the
 * class itself holds only dependency properties for that style to bind. The brushes come in three
 * sets, one for the whole button and one each for a left and a right part. Each set has a normal,
 * pressed, mouse-over and disabled brush. Size values cover a side width and an image's width and
 * height. No property has a change callback or validation, so setting one only changes what the
 * applied template reads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DriveMaster.Src.TryRunOperation
{
    public class ImageButton : Button
    {
        static ImageButton()
        {
            // With this override WPF looks for a style whose key is the ImageButton type instead
            // of using the Button style, so the brushes below show only if that style's template
            // binds them.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ImageButton),
                new FrameworkPropertyMetadata(typeof(ImageButton)));
        }
        /// <summary>
        /// Registered as a Thickness, so four separate values can be given; the default is 0 on
        /// every side.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
            "CornerRadius",
            typeof(Thickness),
            typeof(ImageButton),
            new PropertyMetadata(new Thickness(0))
            );

        /// <summary>
        /// The CLR wrapper only forwards to GetValue and SetValue; XAML bindings and styles bypass
        /// it, so logic added here would not run for them.
        /// </summary>
        public Thickness CornerRadius
        {
            get { return (Thickness)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }



        /// <summary>
        /// All brush properties default to null, so any state a style leaves unset has no brush
        /// unless the template supplies a fallback.
        /// </summary>
        public static readonly DependencyProperty NormalButtonStateBrushProperty = DependencyProperty.Register(
            "NormalButtonStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));
     

        public Brush NormalButtonStateBrush
        {
            get { return (Brush)GetValue(NormalButtonStateBrushProperty); }
            set { SetValue(NormalButtonStateBrushProperty, value); }
        }


        public static readonly DependencyProperty PressButtonStateBrushProperty = DependencyProperty.Register(
            "PressButtonStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush PressButtonStateBrush
        {
            get { return (Brush)GetValue(PressButtonStateBrushProperty); }
            set { SetValue(PressButtonStateBrushProperty, value); }
        }


        public static readonly DependencyProperty MouseOverButtonStateBrushProperty = DependencyProperty.Register(
           "MouseOverButtonStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush MouseOverButtonStateBrush
        {
            get { return (Brush)GetValue(MouseOverButtonStateBrushProperty); }
            set { SetValue(MouseOverButtonStateBrushProperty, value); }
        }

        public static readonly DependencyProperty DisableButtonStateBrushProperty = DependencyProperty.Register(
            "DisableButtonStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush DisableButtonStateBrush
        {
            get { return (Brush)GetValue(DisableButtonStateBrushProperty); }
            set { SetValue(DisableButtonStateBrushProperty, value); }
        }

        /// <summary>
        /// Left-part counterparts of the four state brushes, so the left part can be painted apart
        /// from the main area.
        /// </summary>
        public static readonly DependencyProperty NormalButtonLeftStateBrushProperty = DependencyProperty.Register(
            "NormalButtonLeftStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));


        public Brush NormalButtonLeftStateBrush
        {
            get { return (Brush)GetValue(NormalButtonLeftStateBrushProperty); }
            set { SetValue(NormalButtonLeftStateBrushProperty, value); }
        }


        public static readonly DependencyProperty PressButtonLeftStateBrushProperty = DependencyProperty.Register(
            "PressButtonLeftStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush PressButtonLeftStateBrush
        {
            get { return (Brush)GetValue(PressButtonLeftStateBrushProperty); }
            set { SetValue(PressButtonLeftStateBrushProperty, value); }
        }


        public static readonly DependencyProperty MouseOverButtonLeftStateBrushProperty = DependencyProperty.Register(
           "MouseOverButtonLeftStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush MouseOverButtonLeftStateBrush
        {
            get { return (Brush)GetValue(MouseOverButtonLeftStateBrushProperty); }
            set { SetValue(MouseOverButtonLeftStateBrushProperty, value); }
        }

        public static readonly DependencyProperty DisableButtonLeftStateBrushProperty = DependencyProperty.Register(
            "DisableButtonLeftStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush DisableButtonLeftStateBrush
        {
            get { return (Brush)GetValue(DisableButtonLeftStateBrushProperty); }
            set { SetValue(DisableButtonLeftStateBrushProperty, value); }
        }

        /// <summary>
        /// Right-part counterparts, matching the left set one for one.
        /// </summary>
        public static readonly DependencyProperty NormalButtonRightStateBrushProperty = DependencyProperty.Register(
            "NormalButtonRightStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));


        public Brush NormalButtonRightStateBrush
        {
            get { return (Brush)GetValue(NormalButtonRightStateBrushProperty); }
            set { SetValue(NormalButtonRightStateBrushProperty, value); }
        }


        public static readonly DependencyProperty PressButtonRightStateBrushProperty = DependencyProperty.Register(
            "PressButtonRightStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush PressButtonRightStateBrush
        {
            get { return (Brush)GetValue(PressButtonRightStateBrushProperty); }
            set { SetValue(PressButtonRightStateBrushProperty, value); }
        }


        public static readonly DependencyProperty MouseOverButtonRightStateBrushProperty = DependencyProperty.Register(
           "MouseOverButtonRightStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush MouseOverButtonRightStateBrush
        {
            get { return (Brush)GetValue(MouseOverButtonRightStateBrushProperty); }
            set { SetValue(MouseOverButtonRightStateBrushProperty, value); }
        }

        public static readonly DependencyProperty DisableButtonRightStateBrushProperty = DependencyProperty.Register(
            "DisableButtonRightStateBrush", typeof(Brush), typeof(ImageButton), new PropertyMetadata(null));

        public Brush DisableButtonRightStateBrush
        {
            get { return (Brush)GetValue(DisableButtonRightStateBrushProperty); }
            set { SetValue(DisableButtonRightStateBrushProperty, value); }
        }

        /// <summary>
        /// Typed int with default 0; the default must be of the registered type, or registration
        /// throws when the class is first initialised.
        /// </summary>
        public static readonly DependencyProperty SideWidthProperty = DependencyProperty.Register(
            "SideWidth", typeof(int), typeof(ImageButton), new PropertyMetadata(0));

        public int SideWidth
        {
            get { return (int)GetValue(SideWidthProperty); }
            set { SetValue(SideWidthProperty, value); }
        }




        /// <summary>
        /// The default is 0.0, not 0, because an int literal would box as int and fail the type
        /// check at registration.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register(
            "ImageWidth", typeof(double), typeof(ImageButton), new PropertyMetadata(0.0));

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(
            "ImageHeight", typeof(double), typeof(ImageButton), new PropertyMetadata(0.0));

        /// <summary>
        /// Like ImageWidth, defaults to 0.0 and accepts any double, since no coercion or validation
        /// callback is registered.
        /// </summary>
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

    }
}
