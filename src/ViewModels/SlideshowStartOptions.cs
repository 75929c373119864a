/*
 * Bundles the inputs for starting a slideshow: image lists, a starting image, an optional
 * sort-mode override, a tag, and whether to begin paused.
 */
using System.Collections.Generic;
using Rando.Models;

namespace Rando.ViewModels
{
    public class SlideshowStartOptions
    {
        public List<ImageItem> AllFolderImages { get; set; }
        public List<ImageItem> Images { get; set; } = new List<ImageItem>();
        public ImageItem StartingImage { get; set; }
        public SortMode? OverrideSortMode { get; set; }
        public bool StartPaused { get; set; } = false;
        public Tag Tag { get; set; } = null;
    }
}
