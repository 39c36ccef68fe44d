using System;
using System.Collections.Generic;

namespace BrideVik
{
    /// <summary>
    /// Image sources by name, created once and held weakly, so an image no longer shown anywhere
    /// can be collected and is created again on the next request.
    /// </summary>
    public abstract class WeakImageSourceCache
    {
        private readonly Dictionary<string, WeakReference<IImageSource>> m_Images = new Dictionary<string, WeakReference<IImageSource>>();

        /// <summary>
        /// Null when the image could not be created.
        /// </summary>
        public IImageSource GetImage(string imageName)
        {
            lock (m_Images)
            {
                if (m_Images.TryGetValue(imageName, out var reference) && reference.TryGetTarget(out var cached))
                {
                    return cached;
                }

                var image = CreateImage(imageName);
                if (image != null)
                {
                    m_Images[imageName] = new WeakReference<IImageSource>(image);
                }

                return image;
            }
        }

        protected abstract IImageSource CreateImage(string imageName);
    }
}
