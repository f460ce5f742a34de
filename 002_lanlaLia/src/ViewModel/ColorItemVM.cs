/*
 * Represents one selectable color entry: its fill brush, a recommended brush, and two border
 * brushes whose colors follow the selection state. Setting ContentColorKey parses the hex text
 * into the fill and border brushes. The ContentColorBrush setter then picks the outer border,
 * using DefaultWhiteBorderBrush in place of the fill when the fill is white. IsSelected switches
 * between a black-and-white frame with a 1-unit margin and a frame that matches the fill with no
 * margin. CreateDefaultColorList builds one item for each entry in DefaultColorTable.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using lanlaLia.UIClass;

namespace lanlaLia.ViewModel
{
    public class ColorItemVM : Common.ViewModelBase
    {
        /// <summary>
        /// This is a per-instance field initializer, so it exists before the constructor body runs
        /// and before the ContentColorBrush setter that reads it.
        /// </summary>
        private readonly SolidColorBrush DefaultWhiteBorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#d0d3d4");

        private bool _isSelected;
        private string _contentColorKey;
        private string _recommendColorKey;
        private SolidColorBrush _contentColorBrush;
        private SolidColorBrush _selectedBorderBrush;
        private SolidColorBrush _selectedBorderBrushOuter;
        private SolidColorBrush _recommendColorBrush;
        private Thickness _borderMargin;

        public ColorItemVM()
        {
            // Setting a white fill first makes the ContentColorBrush setter give the outer border
            // DefaultWhiteBorderBrush. The next line then overrides that with plain white.
            ContentColorBrush = new SolidColorBrush(Colors.White);
            SelectedBorderBrushOuter = new SolidColorBrush(Colors.White);
            SelectedBorderBrush = new SolidColorBrush(Colors.Black);
            BorderMargin = new Thickness(0);
            // IsSelected is already false here, so this assignment changes nothing and the
            // deselected styling in its setter does not run.
            IsSelected = false;
        }

        #region properties
        /// <summary>
        /// 是否被選則
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                    // When selected, the item gets a 1-unit margin with a black inner and white
                    // outer border, whatever the content color is.
                    if (value)
                    {
                        BorderMargin = new Thickness(1);
                        SelectedBorderBrush = new SolidColorBrush(Colors.Black);
                        SelectedBorderBrushOuter = new SolidColorBrush(Colors.White);
                    }
                    else
                    {
                        BorderMargin = new Thickness(0);
                        // When deselected, the inner border takes the fill brush itself. The outer
                        // one follows the same white check used in the ContentColorBrush setter.
                        SelectedBorderBrush = ContentColorBrush;
                        // This compares Color values, so any brush whose color is white matches,
                        // not only the instance made in the constructor.
                        if(ContentColorBrush.Color == Colors.White)
                        {
                            SelectedBorderBrushOuter = DefaultWhiteBorderBrush;
                        }
                        else
                        {
                            SelectedBorderBrushOuter = ContentColorBrush;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 被選則時邊框顏色
        /// </summary>
        public SolidColorBrush SelectedBorderBrush
        {
            get { return _selectedBorderBrush; }
            set
            {
                // SolidColorBrush does not overload ==, so this compares references. A new brush
                // with the same color still counts as a change and raises the notification.
                if(_selectedBorderBrush != value)
                {
                    _selectedBorderBrush = value;
                    RaisePropertyChanged("SelectedBorderBrush");
                }
            }
        }

        /// <summary>
        /// 被選則時外框顏色
        /// </summary>
        public SolidColorBrush SelectedBorderBrushOuter
        {
            get { return _selectedBorderBrushOuter; }
            set
            {
                if (_selectedBorderBrushOuter != value)
                {
                    _selectedBorderBrushOuter = value;
                    RaisePropertyChanged("SelectedBorderBrushOuter");
                }
            }
        }

        /// <summary>
        /// 內容顏色Key
        /// </summary>
        public string ContentColorKey
        {
            get { return _contentColorKey; }
            set
            {
                // Three separate brushes are parsed from the same key text, and BrushConverter
                // throws if the text is not a color it can read.
                if(_contentColorKey != value)
                {
                    _contentColorKey = value;
                    RaisePropertyChanged("ContentColorKey");
                    // 選中時邊框顏色Key
                    SelectedBorderBrushOuter = (SolidColorBrush)new BrushConverter().ConvertFrom(_contentColorKey);
                    // 取得顯示內容顏色keyHex
                    SelectedBorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(_contentColorKey);
                    // ContentColorBrush is set last, and its setter replaces the outer border
                    // assigned above with either this brush or DefaultWhiteBorderBrush. None of
                    // these assignments check IsSelected.
                    ContentColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(_contentColorKey);
                }
            }
        }

        /// <summary>
        /// 推薦文字顏色Key
        /// </summary>
        public string RecommendColorKey
        {
            get { return _recommendColorKey; }
            set
            {
                if(_recommendColorKey != value)
                {
                    _recommendColorKey = value;
                    RaisePropertyChanged(nameof(RecommendColorKey));
                    // The recommended brush is parsed the same way and only stored; no border
                    // brush depends on it.
                    RecommendColorBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(_recommendColorKey);
                }
            }
        }

        /// <summary>
        /// 內容顏色
        /// </summary>
        public SolidColorBrush ContentColorBrush
        {
            get { return _contentColorBrush; }
            set
            {
                if(_contentColorBrush != value)
                {
                    _contentColorBrush = value;
                    RaisePropertyChanged(nameof(ContentColorBrush));
                    // A white fill gets DefaultWhiteBorderBrush as its outer border instead of
                    // itself; any other fill is reused as the outer border.
                    if (ContentColorBrush.Color == Colors.White)
                    {
                        SelectedBorderBrushOuter = DefaultWhiteBorderBrush;
                    }
                    else
                    {
                        SelectedBorderBrushOuter = ContentColorBrush;
                    }
                }
            }
        }

        /// <summary>
        /// 推薦顏色
        /// </summary>
        public SolidColorBrush RecommendColorBrush
        {
            get { return _recommendColorBrush; }
            set
            {
                if(_recommendColorBrush != value)
                {
                    _recommendColorBrush = value;
                    RaisePropertyChanged(nameof(RecommendColorBrush));
                }
            }
        }

        /// <summary>
        /// 背景框邊界，用來做顯示顏色邊界
        /// </summary>
        public Thickness BorderMargin
        {
            get { return _borderMargin; }
            set
            {
                if(_borderMargin != value)
                {
                    _borderMargin = value;
                    RaisePropertyChanged(nameof(BorderMargin));
                }
            }
        }
        #endregion

        public static List<ColorItemVM> CreateDefaultColorList()
        {
            // Produces one unselected item for each table entry, 48 in all. Each item's fill and
            // recommended brushes are parsed from its key and value pair.
            var list = new List<ColorItemVM>();
            foreach(var key in DefaultColorTable.Keys)
            {
                string recommendColorKey = DefaultColorTable[key];

                ColorItemVM colorVM = new ColorItemVM();
                colorVM.ContentColorKey = key;
                colorVM.RecommendColorKey = recommendColorKey;
                list.Add(colorVM);
            }
            return list;
        }

        #region Constants

        /// <summary>
        /// Maps each content color key to its recommended color key, both as hex text read by
        /// BrushConverter. Keys must stay unique, because the collection initializer calls Add,
        /// which throws on a duplicate while the type is being initialized.
        /// </summary>
        public static readonly Dictionary<string, string> DefaultColorTable = new Dictionary<string, string>
        {
            { "#feff8d","#0026ff" },
            { "#feff00","#0026ff" },
            { "#ffea00","#0026ff" },
            { "#ffd602","#0026ff" },
            { "#ffab00","#ffffff" },
            { "#ff8900","#ffffff" },
            { "#ffd180","#7508ac" },
            { "#feab40","#7508ac" },
            { "#ff9102","#7508ac" },
            { "#ff6e00","#ffffff" },
            { "#f06800","#ffffff" },
            { "#e26200","#ffffff" },
            { "#ff8a80","#000000" },
            { "#ff5252","#000000" },
            { "#e00000","#ffffff" },
            { "#d50201","#ffffff" },
            { "#be0000","#ffffff" },
            { "#a20000","#ffffff" },
            { "#ea80fc","#000000" },
            { "#df40fb","#ffffff" },
            { "#d500f9","#ffffff" },
            { "#aa00ff","#ffffff" },
            { "#8f00d6","#ffffff" },
            { "#7508ac","#ffffff" },
            { "#8c9eff","#000000" },
            { "#536dfe","#feff00" },
            { "#3d5afe","#feff00" },
            { "#1c3eff","#feff00" },
            { "#0026ff","#feff00" },
            { "#001cbe","#feff00" },
            { "#84ffff","#000000" },
            { "#16ffff","#000000" },
            { "#00e5ff","#000000" },
            { "#06b8d5","#feff8d" },
            { "#02a2bc","#feff8d" },
            { "#008398","#feff8d" },
            { "#cdff90","#000000" },
            { "#b2ff59","#000000" },
            { "#76ff02","#000000" },
            { "#64dd18","#000000" },
            { "#50be0b","#ffffff" },
            { "#3f9b05","#ffffff" },
            { "#ffffff","#000000" },
            { "#d5d5d5","#000000" },
            { "#bbbbbb","#000000" },
            { "#666666","#ffffff" },
            { "#333333","#ffffff" },
            { "#000000","#ffffff" },
        };
        #endregion
    }
}
