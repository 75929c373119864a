/*
 * Declares enumerations for slideshow order, image scaling, how a file name is displayed, which
 * images a slideshow draws from, cloud provider kinds and slideshow commands. Members of the
 * settings-style enums each carry a readable label in a JsonPropertyName attribute.
 * CloudProviderType and SlideshowAction carry none.
 */
using System.Text.Json.Serialization;

namespace Rando.Models
{
    public enum SortMode
    {
        [JsonPropertyName("Random Order")]
        Random,
        [JsonPropertyName("Sequential (by File Path)")]
        Sequential,
        [JsonPropertyName("By Creation Date")]
        CreationDate,
        [JsonPropertyName("By Modified Date")]
        ModifiedDate
    }

    public enum CloudProviderType
    {
        GoogleDrive,
        GooglePhotos,
        Dropbox,
        OneDrive,
        ICloud
    }

    public enum ImageScalingMode
    {
        [JsonPropertyName("Fit to Screen")]
        FitToScreen,
        [JsonPropertyName("Fill Screen")]
        FillScreen,
        [JsonPropertyName("Actual Size")]
        ActualSize
    }

    public enum FileDisplayFormat
    {
        [JsonPropertyName("Filename Only")]
        FilenameOnly,
        [JsonPropertyName("Full Path")]
        FullPath,
        [JsonPropertyName("Folder/Filename")]
        FolderAndFilename
    }

    public enum SlideshowImageSource
    {
        [JsonPropertyName("Selected Images Only")]
        SelectedSubset,
        [JsonPropertyName("Entire Folder")]
        EntireFolder
    }

    /// <summary>
    /// One member per command, with no labels attached.
    /// </summary>
    public enum SlideshowAction
    {
        ToggleFullScreen,
        StartStop,
        NextImage,
        PreviousImage,
        IncreaseInterval,
        DecreaseInterval,
        ToggleSortMode,
        ToggleTransitions,
        ZoomIn,
        ZoomOut,
        ResetZoom,
        Exit
    }
}
