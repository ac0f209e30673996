using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using XSightUI.Utils;

namespace XSightUI.ViewModel
{
    /// <summary>
    /// Lays MainPage out for the window's shape: the details sit right of the background when the
    /// window is at least as wide as tall, and across the bottom when it is taller.
    /// </summary>
    public class OrientationViewModel : INotifyPropertyChanged
    {
        private const string LANDSCAPE_BACKGROUND = "Images/background_landscape.png";
        private const string PORTRAIT_BACKGROUND = "Images/background_portrait.png";

        private static readonly object LOCK_OBJECT = new object();
        private static OrientationViewModel? orientationViewModel;

        private bool? isPortrait;

        public event PropertyChangedEventHandler? PropertyChanged;

        public static OrientationViewModel instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    if (orientationViewModel == null)
                    {
                        orientationViewModel = new OrientationViewModel();
                    }
                    return orientationViewModel;
                }
            }
        }

        public Brush backgroundImage { get; private set; } = null!;
        public int mainRowSpan { get; } = 1;
        public int mainColumnSpan { get; } = 1;
        public int detailsRow { get; private set; }
        public int detailsColumn { get; private set; }
        public int detailsRowSpan { get; private set; }
        public int detailsColumnSpan { get; private set; }
        public VerticalAlignment detailsVerticalAlignment { get; private set; }
        public HorizontalAlignment detailsHorizontalAlignment { get; private set; }

        /// <summary>
        /// The window opens square, which is laid out as landscape.
        /// </summary>
        private OrientationViewModel()
        {
            SetLayout(false);
        }

        public void UpdateLayout(WindowSizeChangedEventArgs args)
        {
            SetLayout(args.Size.Height > args.Size.Width);
        }

        private void SetLayout(bool portrait)
        {
            if (isPortrait == portrait)
            {
                return;
            }
            isPortrait = portrait;

            backgroundImage = new ImageBrush
            {
                ImageSource = Util.GetImageSource(portrait ? PORTRAIT_BACKGROUND : LANDSCAPE_BACKGROUND),
                Stretch = Stretch.UniformToFill
            };
            // MainPage's grid has the details over the status bar in row 0, and two columns.
            detailsRow = 0;
            detailsRowSpan = 1;
            detailsColumn = portrait ? 0 : 1;
            detailsColumnSpan = portrait ? 2 : 1;
            detailsVerticalAlignment = portrait ? VerticalAlignment.Bottom : VerticalAlignment.Center;
            detailsHorizontalAlignment = portrait ? HorizontalAlignment.Stretch : HorizontalAlignment.Right;

            // An empty name tells the bindings that every property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
