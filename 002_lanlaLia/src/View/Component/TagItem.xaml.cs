/*
 * Tag control holding a TagName string that raises a bubbling CloseClicked routed event when its
 * close button is clicked, so any ancestor can handle closes with one handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View.Component
{
    public partial class TagItem
	{
		public static readonly DependencyProperty TagNameProperty = DependencyProperty.Register("TagName", typeof(string), typeof(TagItem), new PropertyMetadata(""));

		public string TagName
		{
			get 
			{
				return (string)GetValue(TagNameProperty);
			}

			set 
			{
				SetValue(TagNameProperty, value);
			}
		}

		/// <summary>
		/// Bubble routing sends the event up from the tag through its ancestors until a handler
		/// marks it handled.
		/// </summary>
		public static readonly RoutedEvent CloseClickedEvent = EventManager.RegisterRoutedEvent(
			"CloseClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TagItem));

		public event RoutedEventHandler CloseClicked
		{
			add { AddHandler(CloseClickedEvent, value); }
			remove { RemoveHandler(CloseClickedEvent, value); }
		}

        public TagItem()
        {
            this.InitializeComponent();
        }

        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(TagItem.CloseClickedEvent));
        }
    }
}
