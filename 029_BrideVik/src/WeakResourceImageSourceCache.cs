/*
 * Loads images embedded as WPF resources in a given assembly for WeakImageSourceCache, which calls
 * CreateImage with an image name. The name is appended to RootPath, turned into a pack URI on the
 * assembly, and read into an ExtendedImageSource. Any failure is traced and gives null.
 */
using System;
using System.Reflection;
using System.Windows;
using ImageFormatType = BrideVik.ApplicationServer.Interfaces.ImageFormatType;

namespace BrideVik
{
    public sealed class WeakResourceImageSourceCache : WeakImageSourceCache
    {
        public string RootPath { get; }
        public Assembly ResourceAssembly { get; }

        public WeakResourceImageSourceCache(Assembly resourceAssembly, string rootPath)
        {
            ResourceAssembly = resourceAssembly;
            RootPath = rootPath;
        }

        protected override IImageSource CreateImage(string imageName)
        {
            // RootPath and the name are joined by plain concatenation and placed directly after
            // the assembly name in the URI. RootPath therefore has to supply whatever separates
            // them.
            var imagePath = RootPath + imageName;

            try
            {
                var assemblyName = ResourceAssembly.GetName().Name;
                var relativeUri = new Uri("pack://application:,,,/" + assemblyName + imagePath);
                var imageFormatType = ExtendedImageFormatType.Png;

                // Names ending in "svg", in any case, load as SVG; every other name loads as a
                // bitmap.
                if (imagePath.EndsWith("svg", StringComparison.CurrentCultureIgnoreCase))
                {
                    imageFormatType = ExtendedImageFormatType.Svg;
                }

                // Errors from a bad URI, a missing resource or a failed decode all land in the
                // catch below and return null.
                var resourceInfo = Application.GetResourceStream(relativeUri);

                var iImageSource = new ExtendedImageSource(resourceInfo.Stream, imageFormatType);

                return iImageSource;
            }
            catch (Exception exception)
            {
                AppTracer.WriteLine(exception);
                return null;
            }
        }
    }
}
