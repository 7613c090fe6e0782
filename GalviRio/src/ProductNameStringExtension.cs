/*
 * Supplies product-dependent text and images to WPF XAML. A markup extension looks up a resource
 * string by key and fills its {0} with ProductInfo.Name. An attached property builds an image
 * resource key by prepending ProductInfo.ImagePrefix. Both read ProductInfo's static fields when
 * they run, so those fields must be set before the XAML using them loads.
 */
using System;
using GalviRio.Properties;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;

namespace GalviRio
{
    public static class ProductInfo
    {
        public static ProductTypeEnum ProductType = ProductTypeEnum.RemotePC;
        public static SetupTypeEnum SetupType = SetupTypeEnum.FullSuite;
        public static string ImagePrefix = "RPC";  // default prefix
        public static string Name = "RemotePC";
    }
    public class ProdnameExtension : MarkupExtension
    {
        public string Key { get; }

        public ProdnameExtension(string key)
        {
            Key = key;
        }

        /// <summary>
        /// A missing key yields !!Key!! as the format string, making the gap visible in the UI. A
        /// resource that holds {1} or a stray brace makes string.Format throw a FormatException.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Retrieve the string from resources
            return string.Format(Properties.strings.ResourceManager.GetString(Key) ?? $"!!{Key}!!", ProductInfo.Name);
        }
    }
    public static class PrefixedImageSource
    {
        public static readonly DependencyProperty DynamicKeyProperty =
            DependencyProperty.RegisterAttached(
                "DynamicKey",
                typeof(string),
                typeof(PrefixedImageSource),
                new PropertyMetadata(null, OnDynamicKeyChanged)
            );
        public static string GetDynamicKey(DependencyObject obj) => (string)obj.GetValue(DynamicKeyProperty);
        public static void SetDynamicKey(DependencyObject obj, string value) => obj.SetValue(DynamicKeyProperty, value);

        /// <summary>
        /// Only Image targets given a string are handled; any other target or a null value is
        /// ignored. Key Logo with prefix RPC becomes RPCLogo, applied as a dynamic resource
        /// reference so Source follows later changes to that resource.
        /// </summary>
        private static void OnDynamicKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (d is Image image)
                {
                    if (e.NewValue is string descriptiveKey)
                    {
                        string finalKey = ProductInfo.ImagePrefix + descriptiveKey;
                        try
                        {
                            // This bypasses compile-time resolution
                            image.SetResourceReference(Image.SourceProperty, finalKey);
                        }
                        catch
                        {
                            Log.WriteLogFile($"E @ ImageResourcePrefixHelper - Failed to apply dynamic resource: {finalKey}");
                        }
                    }
                }
            }catch(Exception ex)
            {
                Log.WriteLogFile($"E @ ImageResourcePrefixHelper - OnDynamicKeyChanged : {ex.ToString()}");
            }
        }
    }
}
