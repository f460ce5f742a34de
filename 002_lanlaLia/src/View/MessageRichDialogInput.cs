/*
 * Carries the title, title visibility and button labels for MessageRichDialog.Show; by default the
 * title is shown and all texts are empty.
 */
namespace lanlaLia.View
{
    public class MessageRichDialogInput
    {
        public bool IsShowTitle { get; set; } = true;
        public string Title { get; set; } = "";
        public string YesContent { get; set; } = "";
        public string NoContent { get; set; } = "";
    }
}
