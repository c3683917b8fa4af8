using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Web;
using System.Web.Http;


namespace PABHtml.Controllers
{
    public class CaptchaController : ApiController
    {

        public byte[] Get()
        {
            var text = "ANGEL";



            return ReadBytes(Path.Combine(Path.GetTempPath(), GenerateCaptchaImage(text)));

        }

        private byte[] ReadBytes(string fileName)
        {

            byte[] textfileBytes = new byte[0];


            if (File.Exists(fileName))
            {
                try
                { FileStream fs = File.OpenRead(fileName);

                    byte[] b = new byte[fs.Length];

                    fs.Read(b, 0, (int)fs.Length);

                    textfileBytes = b;
                }

                catch (IOException e)
                {
                    throw new IOException(e.Message);
                }
            }

           
            return textfileBytes;
        }
  
 
     
        private string GenerateCaptchaImage(string imageText)
        {

            Font aFont;
            int j;
            Image aImage = Image.FromFile(HttpContext.Current.Server.MapPath("~/images/imageBack.jpg"));


            Bitmap aBitmap = new Bitmap(aImage);
          Graphics aGraphics = Graphics.FromImage(aBitmap);

            Brush aBrush = new SolidBrush(Color.Black);

            for (j = 0; j <= imageText.Length - 1; j++)

            {
                aFont = new Font("Arial", 20, FontStyle.Bold);

                string nextText = imageText.Substring(j, 1);



                aGraphics.DrawString(nextText, aFont, aBrush, j * 20, 35);

                aGraphics.Flush();

            }

            //Random file name is generated and Captcha file is save in that file name

            String fName = new Random().Next().ToString() + ".gif";

            aBitmap.Save(Path.Combine(Path.GetTempPath(), fName), ImageFormat.Gif);

            aBitmap.Dispose();

            aGraphics = null;

            //Return the randam file name in order to genreate caotcha.

            return fName;

        }

    }

   
}
