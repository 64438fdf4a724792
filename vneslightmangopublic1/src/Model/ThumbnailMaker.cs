/*
 * Saves a texture as a PNG thumbnail in the application's isolated storage and loads such files
 * back as bitmaps. Create and Get share nothing but the path string, so a thumbnail is read back
 * by passing Get the same path that Create wrote.
 */
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Media.Imaging;

namespace vneslightmangopublic1.Model
{
   public class ThumbnailMaker
    {

        /// <summary>
        /// Defaults used by Create when the caller gives no size; SaveAsPng scales the texture to
        /// 256 by 224.
        /// </summary>
        public const int ThumbWidth = 256;
        public const int ThumbHeight = 224;

        /// <summary>
        /// FileMode.Create truncates any file already at path, so each call replaces the previous
        /// thumbnail. The "sav" directory is ensured first.
        /// </summary>
        public static void Create(Texture2D texture, string path, int width = ThumbWidth, int height = ThumbHeight)
        {
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {

                if (!isolatedStorage.DirectoryExists("sav")) isolatedStorage.CreateDirectory("sav");
                {
                    using (var fileStream = isolatedStorage.OpenFile(path, FileMode.Create))
                    {
                        texture.SaveAsPng(fileStream, width, height);
                    }
                }
            }
        }

        /// <summary>
        /// Always returns a BitmapImage, never null; when the file is missing or empty, no source
        /// is set and the caller gets an image with nothing in it.
        /// </summary>
        public static BitmapImage Get(string path, BitmapCreateOptions options = BitmapCreateOptions.BackgroundCreation)
        {
            BitmapImage storedImage = new BitmapImage();


            storedImage.CreateOptions = options;
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isolatedStorage.FileExists(path))
                {
                    using (var fileStream = isolatedStorage.OpenFile(path, FileMode.Open))
                    {
                        // A zero-length file is skipped rather than handed to SetSource as an
                        // image.
                        if (fileStream.Length > 0)
                        {
                            storedImage.SetSource(fileStream);
                        }
                    }
                }
            }

            return storedImage;


        }



    }
}
