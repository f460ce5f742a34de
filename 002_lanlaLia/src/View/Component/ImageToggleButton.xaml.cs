/*
 * Extends ToggleButton with four ImageSource dependency properties, one each for the normal,
 * checked, disabled and hover looks, so markup can give the button a picture per state. The
 * code-behind only registers these properties and wraps them in CLR properties. It holds no logic
 * that picks which image to show, so that choice rests with whatever template or trigger reads
 * them. Each property defaults to null, so a state that is never set has no image.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// ImageToggleButton.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ImageToggleButton : ToggleButton
    {

        //####################################################################
        // 종속성 프로퍼티
        //####################################################################
        public static readonly DependencyProperty IconNormalProperty =
            DependencyProperty.Register("IconNormal", typeof(ImageSource), typeof(ImageToggleButton), new UIPropertyMetadata(null));
        /// <summary>
        /// Registered like IconNormal with a null default. The name string must match the CLR
        /// wrapper below, or XAML bindings and setters cannot resolve it by name.
        /// </summary>
        public static readonly DependencyProperty IconCheckedProperty =
            DependencyProperty.Register("IconChecked", typeof(ImageSource), typeof(ImageToggleButton), new UIPropertyMetadata(null));
        /// <summary>
        /// Image for the disabled state. It stays null unless set, because nothing in this class
        /// falls back to IconNormal.
        /// </summary>
        public static readonly DependencyProperty IconDisableProperty =
            DependencyProperty.Register("IconDisable", typeof(ImageSource), typeof(ImageToggleButton), new UIPropertyMetadata(null));
        /// <summary>
        /// Image for the hover state, registered the same way with a null default.
        /// </summary>
        public static readonly DependencyProperty IconHoverProperty =
            DependencyProperty.Register("IconHover", typeof(ImageSource), typeof(ImageToggleButton), new UIPropertyMetadata(null));

        //####################################################################
        
        #region 생성자
        //********************************************************************
        /// <summary>
        /// 생성자
        /// </summary>
        //********************************************************************
        public ImageToggleButton()
        {
            // Loads the companion XAML that defines the button's look; without it the
            // markup-defined parts never exist.
            InitializeComponent();
        }
        #endregion //@ 생성자
        //####################################################################
        

        //####################################################################

        #region IconNormal
        //********************************************************************
        /// <summary>
        /// IconNormal
        /// </summary>
        //********************************************************************
        public ImageSource IconNormal
        {
            // The wrappers only forward to GetValue and SetValue. Bindings, styles and animations
            // set the dependency property directly and bypass them, so logic added to a setter
            // here would not run for those.
            get { return (ImageSource)GetValue(IconNormalProperty); }
            set { SetValue(IconNormalProperty, value); }
        }
        #endregion //@ IconNormal
        //####################################################################
        
        #region IconChecked
        //********************************************************************
        /// <summary>
        /// IconChecked
        /// </summary>
        //********************************************************************
        public ImageSource IconChecked
        {
            // The cast yields null when IconChecked was never set, since the registered default is
            // null.
            get { return (ImageSource)GetValue(IconCheckedProperty); }
            set { SetValue(IconCheckedProperty, value); }
        }
        #endregion //@ IconChecked
        //####################################################################
        
        #region IconDisable
        //********************************************************************
        /// <summary>
        /// IconDisable
        /// </summary>
        //********************************************************************
        public ImageSource IconDisable
        {
            get { return (ImageSource)GetValue(IconDisableProperty); }
            set { SetValue(IconDisableProperty, value); }
        }
        #endregion //@ IconDisable
        //####################################################################
        
        #region IconHover
        //********************************************************************
        /// <summary>
        /// IconHover
        /// </summary>
        //********************************************************************
        public ImageSource IconHover
        {
            get { return (ImageSource)GetValue(IconHoverProperty); }
            set { SetValue(IconHoverProperty, value); }
        }
        #endregion //@ IconHover
        //####################################################################


    }
}
