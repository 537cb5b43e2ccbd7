using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WeldaVio.Xaml.Elements;

/// <summary>
/// An animated GIF, by default the loading indicator of the theme; the frames are shown in turn
/// while the image is visible.
/// </summary>
public class GifImage : Image
{
    /// <summary>
    /// Starts empty so Loaded knows nothing has been decoded yet.
    /// </summary>
    private BitmapFrame[] _frames = new BitmapFrame[0];
    private int _frame;
    /// <summary>
    /// Every frame shows for 100 ms; the GIF's own frame delays are not used.
    /// </summary>
    private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };

    public static readonly DependencyProperty GifSourceProperty =
        DependencyProperty.Register("GifSource", typeof(Uri), typeof(GifImage),
            new PropertyMetadata(new Uri("pack://application:,,,/WeldaVio.Xaml.Elements;component/Themes/Resources/loading.gif"), (d, e) => ((GifImage)d).Load()));

    public Uri GifSource
    {
        get { return (Uri)GetValue(GifSourceProperty); }
        set { SetValue(GifSourceProperty, value); }
    }

    public GifImage()
    {
        _timer.Tick += (sender, e) =>
        {
            // Wraps to the first frame. The timer runs only with more than one frame, so Length is
            // never zero here.
            _frame = (_frame + 1) % _frames.Length;
            Source = _frames[_frame];
        };
        IsVisibleChanged += (sender, e) => Animate();
        // The default GifSource never raises the changed callback, so Loaded decodes it.
        Loaded += (sender, e) =>
        {
            if (_frames.Length == 0)
                Load();
        };
    }

    private void Load()
    {
        // OnLoad decodes all frames now, not on first display.
        var decoder = new GifBitmapDecoder(GifSource, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
        _frames = new BitmapFrame[decoder.Frames.Count];
        decoder.Frames.CopyTo(_frames, 0);
        _frame = 0;
        Source = _frames.Length > 0 ? _frames[0] : null;
        Animate();
    }

    private void Animate()
    {
        // The timer runs only while visible and with at least two frames.
        if (IsVisible && _frames.Length > 1)
            _timer.Start();
        else
            _timer.Stop();
    }
}
