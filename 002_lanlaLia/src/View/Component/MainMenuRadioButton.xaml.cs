/*
 * Extends RadioButton with four ImageSource dependency properties for the normal, hover, pressed
 * and disabled looks of a main menu entry. As a RadioButton it keeps the group behaviour where
 * checking one entry unchecks the others in its group, so a set of these acts as a single-choice
 * menu. The code-behind only registers and wraps the image properties, each null by default. Which
 * image appears in which state is up to the template or triggers that read them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanlaLia.View.Component
{
    /// <summary>
    /// MainMenuRadioButton.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainMenuRadioButton : RadioButton
    {
        //####################################################################
        // 종속성 프로퍼티
        //####################################################################
        public static readonly DependencyProperty IconNormalProperty =
            DependencyProperty.Register("IconNormal", typeof(ImageSource), typeof(MainMenuRadioButton), new UIPropertyMetadata(null));
        /// <summary>
        /// Hover image. Unlike ImageToggleButton, this control has a pressed image instead of a
        /// checked one.
        /// </summary>
        public static readonly DependencyProperty IconHoverProperty =
            DependencyProperty.Register("IconHover", typeof(ImageSource), typeof(MainMenuRadioButton), new UIPropertyMetadata(null));
        /// <summary>
        /// Pressed image, null until set.
        /// </summary>
        public static readonly DependencyProperty IconPressProperty =
            DependencyProperty.Register("IconPress", typeof(ImageSource), typeof(MainMenuRadioButton), new UIPropertyMetadata(null));
        /// <summary>
        /// Disabled image. Nothing in this class falls back to IconNormal when it is left null.
        /// </summary>
        public static readonly DependencyProperty IconDisableProperty =
            DependencyProperty.Register("IconDisable", typeof(ImageSource), typeof(MainMenuRadioButton), new UIPropertyMetadata(null));


        //####################################################################
        
        #region 생성자
        //********************************************************************
        /// <summary>
        /// 생성자
        /// </summary>
        //********************************************************************
        public MainMenuRadioButton()
        {
            // Loads the companion XAML; it has to run before the markup-defined look exists.
            InitializeComponent();
        }
        #endregion //@ 생성자
        //####################################################################

        #region IconNormal
        //********************************************************************
        /// <summary>
        /// IconNormal
        /// </summary>
        //********************************************************************
        public ImageSource IconNormal
        {
            // Wrapper only: values set by styles or bindings go straight to the dependency
            // property without passing through this setter.
            get { return (ImageSource)GetValue(IconNormalProperty); }
            set { SetValue(IconNormalProperty, value); }
        }
        #endregion //@ IconNormal
        //#####################################################################
        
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
        //#####################################################################
        
        #region IconPress
        //********************************************************************
        /// <summary>
        /// IconPress
        /// </summary>
        //********************************************************************
        public ImageSource IconPress
        {
            get { return (ImageSource)GetValue(IconPressProperty); }
            set { SetValue(IconPressProperty, value); }
        }
        #endregion //@ IconPress
        //#####################################################################
        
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
        //#####################################################################
        
    }
}
