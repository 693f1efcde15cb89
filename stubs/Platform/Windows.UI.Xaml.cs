// Plain stand-in for the host's XAML surface that a tile background task uses (Windows.UI.Xaml):
// the rendering task base, the few element types a tile is built from, and a renderer that gives
// blank pixels of the asked size (it lays nothing out and draws nothing).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.UI.Xaml
{
    public class UIElement { }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
    }
}

namespace Windows.UI.Xaml.Media
{
    public class ImageSource { }
}

namespace Windows.UI.Xaml.Controls
{
    public class StackPanel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public Media.ImageSource Source { get; set; }
    }
}

namespace Windows.UI.Xaml.Media.Imaging
{
    /// <summary>A background task that may render XAML; Run hands on to OnRun.</summary>
    public class XamlRenderingBackgroundTask : IBackgroundTask
    {
        public void Run(IBackgroundTaskInstance taskInstance) { OnRun(taskInstance); }
        protected virtual void OnRun(IBackgroundTaskInstance taskInstance) { }
    }

    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; }
    }

    public class RenderTargetBitmap : ImageSource
    {
        byte[] pixels = new byte[0];
        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        /// <summary>"Renders" the element at the given size: blank BGRA pixels.</summary>
        public IAsyncAction RenderAsync(UIElement element, int scaledWidth, int scaledHeight)
        {
            PixelWidth = scaledWidth;
            PixelHeight = scaledHeight;
            pixels = new byte[scaledWidth * scaledHeight * 4];
            return new TaskAsyncAction(Task.CompletedTask);
        }

        public Task<IBuffer> GetPixelsAsync() { return Task.FromResult(pixels.AsBuffer()); }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferArrays
    {
        public static byte[] ToArray(this IBuffer source) { return ((ByteBuffer)source).Bytes; }
    }
}
