/*
 * Contract for an async Optimizar step that takes image bytes plus a target width and height.
 */
using System.Threading.Tasks;

namespace SELDERIA.Services
{
    public interface IImageResizer
    {
        Task<byte[]> Optimizar(byte[] imageData, float width, float height);
    }
}
