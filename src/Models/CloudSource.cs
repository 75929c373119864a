namespace Rando.Models
{
    /// <summary>
    /// Where a cloud-based image comes from; an ImageItem without one is a local file.
    /// </summary>
    public class CloudSource
    {
    }
}
