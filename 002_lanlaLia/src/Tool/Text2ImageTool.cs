using System.Drawing;

namespace lanlaLia.Tool
{
  /// <summary>
  /// Text轉Image的工具
  /// </summary>
  public class Text2ImageTool
  {
    /// <summary>
    /// 將文稿繪製成圖片並儲存
    /// </summary>
    /// <param name="text">文稿內容</param>
    /// <param name="font">字體</param>
    /// <param name="textColor">文字顏色</param>
    /// <param name="maxWidth">圖片寬度</param>
    /// <param name="path">圖片儲存路徑</param>
    public static void DrawText(string text, Font font, Color textColor, int maxWidth, string path)
    {
      //first, create a dummy bitmap just to get a graphics object
      Image img = new Bitmap(1, 1);
      // A 1x1 bitmap exists only to get a Graphics object for MeasureString.
      Graphics drawing = Graphics.FromImage(img);

      //measure the string to see how big the image needs to be
      SizeF textSize = drawing.MeasureString(text, font, maxWidth);
      StringFormat sft = new StringFormat();
      sft.Trimming = StringTrimming.Word;

      //free up the dummy image and old graphics object
      img.Dispose();
      drawing.Dispose();

      //create a new image of the right size
      img = new Bitmap((int)textSize.Width, (int)textSize.Height);
      drawing = Graphics.FromImage(img);
      drawing.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
      drawing.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
      drawing.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
      drawing.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
      drawing.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

      //paint the background
      drawing.Clear(Color.Transparent);

      //create a brush for the text
      Brush textBrush = new SolidBrush(textColor);

      drawing.DrawString(text, font, textBrush, new RectangleF(0, 0, textSize.Width, textSize.Height), sft);

      drawing.Save();

      textBrush.Dispose();
      drawing.Dispose();

      // Saving as PNG keeps the transparent background set by Clear.
      img.Save(path, System.Drawing.Imaging.ImageFormat.Png);

      img.Dispose();
    }
  }
}
