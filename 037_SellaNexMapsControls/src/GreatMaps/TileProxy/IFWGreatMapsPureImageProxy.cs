/*
 * Image proxy that decodes tile streams with the standard WPF proxy and wraps each decoded image
 * in IFWGreatMapsPureImage, so tiles can later be faded or hidden; saving is passed straight
 * through.
 */
namespace SellaNex.Maps.Controls.GreatMaps.TileProxy
{
    using System.IO;
    using GMap.NET;
    using GMap.NET.WindowsPresentation;

    public class IFWGreatMapsPureImageProxy : PureImageProxy
    {
        public static readonly IFWGreatMapsPureImageProxy Instance = new IFWGreatMapsPureImageProxy();
        protected readonly WindowsPresentationImageProxy m_refInternalProxy = WindowsPresentationImageProxy.Instance;

        /// <summary>
        /// Returns null when the inner proxy yields null or an image that is not a
        /// WindowsPresentationImage.
        /// </summary>
        public override PureImage FromStream(Stream stream)
        {
            var image = m_refInternalProxy.FromStream(stream) as WindowsPresentationImage;

            if (image != null) {
                return new IFWGreatMapsPureImage(image);
            }

            return null;
        }

        public override bool Save(Stream stream, PureImage image)
        {
            return m_refInternalProxy.Save(stream, image);
        }
    }
}
