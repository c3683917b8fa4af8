/*
 * Produces a CAPTCHA picture as raw bytes: Get picks five random capital letters,
 * GenerateCaptchaImage draws them onto a background image and saves a GIF under a random name in
 * the system temp folder, and ReadBytes loads that file and deletes it. Only the file name travels
 * between the two helpers, so both must resolve it against Path.GetTempPath().
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web;
using System.Web.Http;


namespace PABHtml.Controllers
{
    public class CaptchaController : ApiController
    {

        public byte[] Get()
        {
            var bytes = new byte[5];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            // Each random byte maps to a letter by b % 26 counted from 'A'; for example byte 200
            // gives 200 % 26 = 18, which is 'S'.
            var text = new string(bytes.Select(b => (char)('A' + b % 26)).ToArray());



            return ReadBytes(Path.Combine(Path.GetTempPath(), GenerateCaptchaImage(text)));

        }

        /// <summary>
        /// Returns an empty array when the file does not exist; after a full read the file is
        /// deleted so temp images do not pile up.
        /// </summary>
        private byte[] ReadBytes(string fileName)
        {

            byte[] imageBytes = new byte[0];


            if (File.Exists(fileName))
            {
                try
                { using (FileStream fs = File.OpenRead(fileName))
                    {
                    byte[] b = new byte[fs.Length];

                    fs.Read(b, 0, (int)fs.Length);

                    imageBytes = b;
                    }
                    File.Delete(fileName);
                }

                catch (IOException e)
                {
                    throw new IOException(e.Message);
                }
            }

           
            return imageBytes;
        }
  
 
     
        private string GenerateCaptchaImage(string imageText)
        {

            Font aFont;
            int j;
            Image aImage = Image.FromFile(HttpContext.Current.Server.MapPath("~/images/imageBack.jpg"));


            Bitmap aBitmap = new Bitmap(aImage);
          Graphics aGraphics = Graphics.FromImage(aBitmap);

            Brush aBrush = new SolidBrush(Color.Black);

            // Letters are drawn one at a time 20 pixels apart at y 35, so the fifth letter (j = 4)
            // starts at x 80.
            for (j = 0; j <= imageText.Length - 1; j++)

            {
                aFont = new Font("Arial", 20, FontStyle.Bold);

                string nextText = imageText.Substring(j, 1);



                aGraphics.DrawString(nextText, aFont, aBrush, j * 20, 35);

                aGraphics.Flush();

                aFont.Dispose();

            }

            //Random file name is generated and the captcha is saved under that file name

            String fileName = new Random().Next().ToString() + ".gif";

            aBitmap.Save(Path.Combine(Path.GetTempPath(), fileName), ImageFormat.Gif);

            aGraphics.Dispose();
            aBrush.Dispose();
            aImage.Dispose();
            aBitmap.Dispose();

            //Return the random file name in order to generate the captcha.

            return fileName;

        }

    }

   
}
