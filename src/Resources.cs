/*
 * Strongly typed access to Resources.resx: the tool window titles and the check-box images of the
 * counter trees.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// Each property looks its resource up by a fixed name on every get; only the manager itself is
    /// kept between calls.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// Created on first access and reused afterwards; the base name must match the embedded
        /// resource's namespace and file name, or each lookup throws
        /// MissingManifestResourceException.
        /// </summary>
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("LorbeVan.CLProfiler.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Null unless set, in which case the lookups use the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static string SessionExplorerWindowTitle
        {
            // GetString gives null when the resources have no entry of this name.
            get { return ResourceManager.GetString("SessionExplorerWindowTitle", Culture); }
        }

        internal static string SessionWindowTitle
        {
            get { return ResourceManager.GetString("SessionWindowTitle", Culture); }
        }

        internal static string TimelineWindowTitle
        {
            get { return ResourceManager.GetString("TimelineWindowTitle", Culture); }
        }

        internal static string CodeViewerWindowTitle
        {
            get { return ResourceManager.GetString("CodeViewerWindowTitle", Culture); }
        }

        internal static string KernelOccupancyWindowTitle
        {
            get { return ResourceManager.GetString("KernelOccupancyWindowTitle", Culture); }
        }

        internal static string SessionListWindowTitle
        {
            get { return ResourceManager.GetString("SessionListWindowTitle", Culture); }
        }

        internal static Bitmap CheckBoxUnchecked
        {
            // A missing entry gives null, and an entry of another type makes the cast throw
            // InvalidCastException.
            get { return (Bitmap)ResourceManager.GetObject("CheckBoxUnchecked", Culture); }
        }

        internal static Bitmap CheckBoxPartialChecked
        {
            get { return (Bitmap)ResourceManager.GetObject("CheckBoxPartialChecked", Culture); }
        }

        internal static Bitmap CheckBoxChecked
        {
            get { return (Bitmap)ResourceManager.GetObject("CheckBoxChecked", Culture); }
        }
    }
}
