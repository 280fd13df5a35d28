using System.Threading.Tasks;

namespace Obbezo.Infraestructure.Imaging
{
    /// <summary>
    /// Recompresses a picture to at most maxOutputSize bytes; null when it cannot. ImageResizer does
    /// it on every platform.
    /// </summary>
    public interface IImageResizer
    {
        Task<byte[]> Resize(byte[] imageData, long maxOutputSize, int compressionQuality);
    }
}
