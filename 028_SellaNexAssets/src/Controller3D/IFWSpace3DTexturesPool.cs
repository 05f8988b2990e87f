/*
 * Loads images from URIs into view-model textures and shares one texture per URI text through a
 * static pool. GetImage returns the cached texture, or creates one and subscribes to its Disposed
 * event. That handler unsubscribes and drops the entry, so a disposed texture is replaced by a new
 * instance on the next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Controller3D
{
    public class IFWSpace3DTexture : IFWViewModel
    {
        #region IFWTexture

        public Uri ImageUri { get; protected set; }
        public ImageSource ImageData { get; protected set; }

        public IFWSpace3DTexture(Uri refUri)
        {
            ImageUri = refUri;

            // A null URI, or any exception while the bitmap is set up, leaves ImageData null
            // instead of failing construction.
            try
            {
                if(refUri != null)
                {
                    // initialize image
                    ImageData = new BitmapImage();
                    (ImageData as BitmapImage).BeginInit();
                    (ImageData as BitmapImage).UriSource = refUri;
                    (ImageData as BitmapImage).EndInit();
                }
                else
                {
                    ImageData = null;
                }
              
            }
            catch (Exception)
            {
                ImageData = null;
            }
        }

        #region IFWViewModel Members

        public override void Dispose()
        {
            ImageData = null;
            base.Dispose();
        }

        #endregion

        #endregion
    }

    #region IFWTexturesPool

    public static class IFWSpace3DTexturesPool
    {
        /// <summary>
        /// Keyed by Uri.ToString(), so distinct Uri objects with the same text share one texture.
        /// </summary>
        static Dictionary<string, IFWSpace3DTexture> m_mapUriToImages
            = new Dictionary<string, IFWSpace3DTexture>();

        public static IFWSpace3DTexture GetImage(Uri uriImageUri)
        {
            // A null Uri throws here, so textures without a URI never enter the pool.
            string strId = uriImageUri.ToString();

            // check if image already instantiated
            if(m_mapUriToImages.ContainsKey(strId))
            {
                return m_mapUriToImages[strId];
            }

            IFWSpace3DTexture refImage = new IFWSpace3DTexture(uriImageUri);
            // don't forget to remove image from list of managed images at Dispose
            refImage.Disposed += OnTextureDisposed;
            m_mapUriToImages[strId] = refImage;

            return refImage;

        }

        /// <summary>
        /// Disposing a shared texture removes it for everyone: holders of the cached reference keep
        /// the disposed instance, while later GetImage calls get a new one.
        /// </summary>
        static void OnTextureDisposed(object sender, EventArgs e)
        {
            string strId = (sender as IFWSpace3DTexture).ImageUri.ToString();

            (sender as IFWSpace3DTexture).Disposed -= OnTextureDisposed;

            if (m_mapUriToImages.ContainsKey(strId))
            {
                m_mapUriToImages.Remove(strId);
            }
        }
    }

    #endregion

}
