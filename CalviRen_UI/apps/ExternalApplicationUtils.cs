/*
 * Static helpers for the add-in UI: loading an image embedded in this assembly as a bitmap for
 * ribbon icons, and opening a link on a mouse click.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace CalviRen_UI.apps
{
  public abstract class ExternalApplicationUtils
  {
    #region Get embedded image and show image as icon
    public static BitmapSource GetEmbeddedImage(string imagePath)
    {
      //get embed image
      try
      {
        Assembly a = Assembly.GetExecutingAssembly();
        // imagePath is the manifest resource name; any failure, including a missing resource, is
        // rethrown as one exception naming the path.
        Stream s = a.GetManifestResourceStream(imagePath);
        return BitmapFrame.Create(s);
      }
      catch
      {
        throw new Exception("Image " + imagePath + " has not been loaded! Check if the 'Build Action' of the image has been set to 'Embedded Action'!");
      }
    }
    #endregion

    public static void OpenLink(string link, MouseButtonEventArgs e)
    {
      // Empty or null links leave the mouse event unhandled; otherwise the link goes to the shell
      // and the event is marked handled.
      if (string.IsNullOrEmpty(link))
        return;

      Process.Start(new ProcessStartInfo(link));
      e.Handled = true;
    }
  }
}
