/*
 * Contract that renders text as an image stream of a given size, or saves it as a QR image.
 */
using System.IO;
using System.Threading.Tasks;

namespace ChatPointX.Services
{
    public interface IBarcodeService
    {
        Stream ConvertImageStream(string text, int width, int height);

        Task<string> SaveQRAsImage(string text);
    }
}
