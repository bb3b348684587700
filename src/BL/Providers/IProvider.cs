using System;
using System.Collections.Generic;

namespace YAWD.BL.Providers
{
    /// <summary>
    /// A picture provider driven by UcProvider: it downloads into its own folder and reports its
    /// progress through the events.
    /// </summary>
    public interface IProvider
    {
        event EventHandler ProgressChanged;
        event EventHandler CurrentImageChanged;
        event EventHandler ImagesChanged;

        /// <summary>
        /// Progress of the running download, 0 to 100.
        /// </summary>
        double Current { get; set; }

        string CurrentImage { get; set; }

        string LastDwImage { get; }

        IList<string> Images { get; set; }

        DateTime LastUpdated { get; }

        string URL { get; }

        void Init();

        /// <summary>
        /// Downloads the newest pictures.
        /// </summary>
        void update();

        /// <summary>
        /// Downloads every picture the provider serves.
        /// </summary>
        void getAll();

        void CancelAsync();
    }
}
