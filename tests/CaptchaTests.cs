/*
 * Fetches the captcha as a base64 string, decodes it to an image, and checks that it is a GIF the
 * same size as the site's background image; two successive fetches must differ.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace PABHtml.Tests
{
    public class CaptchaTests
    {
        [Fact]
        public void CaptchaIsAGifOfTheBackgroundsSize()
        {
            var gif = Convert.FromBase64String((string)Api.Get("api/Captcha"));
            using (var image = Image.FromStream(new MemoryStream(gif)))
            using (var background = Image.FromFile(Path.Combine(Api.WebRoot, "images", "imageBack.jpg")))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Gif.Guid, image.RawFormat.Guid);
                Assert.Equal(background.Size, image.Size);
            }
            Assert.NotEqual((string)Api.Get("api/Captcha"), (string)Api.Get("api/Captcha"));
        }
    }
}
