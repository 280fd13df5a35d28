using System.Threading.Tasks;

namespace Obbezo.Infraestructure.Imaging
{
    /// <summary>
    /// Recompresses a picture to at most maxOutputSize bytes; null when it cannot. Handed in by the
    /// platform.
    /// </summary>
    public interface IImageResizer
    {
        Task<byte[]> Resize(byte[] imageData, long maxOutputSize, int compressionQuality);
    }
}
