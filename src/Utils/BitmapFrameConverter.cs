using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace YAWD.Utils
{
    internal class BitmapFrameConverter : IValueConverter
    {
        public double DecodePixelWidth { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            FileStream stream = null;
            try
            {
                var filename = value as string;
                if (filename != null)
                {
                    var bi = new BitmapImage();

                    bi.BeginInit();
                    // The converter opens its own stream so it can close it right after loading.
                    bi.StreamSource = stream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    // This matches the item width, so only a thumbnail-sized bitmap is held in
                    // memory.
                    bi.DecodePixelWidth = (int)DecodePixelWidth;
                    // OnLoad decodes the whole file during EndInit. That allows the stream to be
                    // disposed below without holding a lock on the file, so Delete can remove it.
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
                    bi.EndInit();
                    // Freezing makes the bitmap immutable and usable across threads.
                    bi.Freeze();
                    bi.StreamSource.Dispose();

                    return bi;
                }
                return DependencyProperty.UnsetValue;
            }
            catch (Exception)
            {
                // A missing or undecodable file yields UnsetValue, and the item shows no image
                // instead of throwing. A stream already opened is closed so the file stays free.
                stream?.Dispose();
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }

    }
}
