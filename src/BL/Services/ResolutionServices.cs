/*
 * Passes resolution reads and updates straight through to the shared Dal instance, with no caching
 * or filtering of its own.
 */
#region

using System.Collections;
using System.Collections.Generic;
using YAWD.Data;

#endregion

namespace YAWD.BL.Services
{
    internal static class ResolutionServices
    {
        #region Static Methods

        public static IList<string> GetEnabledResolutions()
        {
            return Dal.GetInstance.GetEnabledResolutions();
        }

        /// <summary>
        /// Gets the resolutions.
        /// </summary>
        /// <returns>List of the resolutions.</returns>
        public static IList GetResolutions()
        {
            return Dal.GetInstance.GetResolutions();
        }

        /// <summary>
        /// Updates the resolutions.
        /// </summary>
        /// <param name="resolutions">The resolutions.</param>
        public static void UpdateResolutions(IList resolutions)
        {
            // Each element is cast to Resolution, so any other type throws InvalidCastException;
            // the rows are written one Dal call at a time.
            foreach (Resolution resolution in resolutions)
                Dal.GetInstance.UpdateResolution(resolution);
        }
        #endregion
    }
}
