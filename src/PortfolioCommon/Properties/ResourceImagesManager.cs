/*
 * Returns bitmaps sized for the screen's DPI, with nine prebuilt sizes per image. Each public
 * property passes its own static cache and a lambda that maps a DPI value to a resource bitmap.
 * GetCachedImage reads the current DPI, loads and caches the image on first use, and falls back to
 * the 100 size when the lambda has no image for that DPI. The return path always clones, so
 * callers never hold the cached instance.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Drawing;
using System.Windows.Forms;
using SimplesNet;

namespace PortfolioCommon.Properties
{
    public class ResourceImagesManager
    {
        /// <summary>
        /// One cache per image, keyed by DPI, holding at most one bitmap per DPI value; being
        /// static, it is shared by every call.
        /// </summary>
        private static Dictionary<DisplaySetting.DPI, Bitmap> _closePositionDPICache = new Dictionary<DisplaySetting.DPI, Bitmap>();
        private static Dictionary<DisplaySetting.DPI, Bitmap> _pauseDPICache = new Dictionary<DisplaySetting.DPI, Bitmap>();
        private static Dictionary<DisplaySetting.DPI, Bitmap> _resumeDPICache = new Dictionary<DisplaySetting.DPI, Bitmap>();
        private static Dictionary<DisplaySetting.DPI, Bitmap> _strategyDPICache = new Dictionary<DisplaySetting.DPI, Bitmap>();
        private static Dictionary<DisplaySetting.DPI, Bitmap> _symbolDPICache = new Dictionary<DisplaySetting.DPI, Bitmap>();

        /// <summary>
        /// For the current DpiX, a cache hit returns at once and a miss calls load. Example: at
        /// _150_ with nothing cached, load(_150_) returns the 150 bitmap, which is stored under
        /// _150_. A DPI that the lambda maps to null is never stored, so each later call at that
        /// DPI calls load again before falling back.
        /// </summary>
        private static Bitmap GetCachedImage(Dictionary<DisplaySetting.DPI, Bitmap> cache, Func<DisplaySetting.DPI, Bitmap> load)
        {
            DisplaySetting.DPI dpi = (DisplaySetting.DPI)DisplaySetting.DpiX;
            if (!cache.ContainsKey(dpi))
            {
                Bitmap image = load(dpi);
                if (image != null)
                {
                    cache[dpi] = image;
                }
                else
                {
                    // The current DPI has no image, so the _100_ entry is used and loaded only if
                    // absent; dpi now names that key, which the return reads.
                    dpi = DisplaySetting.DPI._100_;
                    if (!cache.ContainsKey(dpi))
                        cache[dpi] = load(dpi);
                }
            }
            // Cloning gives the caller its own Bitmap, so disposing or changing it leaves the
            // cached one intact.
            return (Bitmap)cache[dpi].Clone();
        }

        public static System.Drawing.Bitmap ClosePosition
        {
            get
            {
                // The lambda only chooses the resource; GetCachedImage decides when it runs, which
                // is once for each DPI that has an image.
                return GetCachedImage(_closePositionDPICache, dpi =>
                {
                    switch (dpi)
                    {
                        case DisplaySetting.DPI._100_: return Resources.ClosePosition100;
                        case DisplaySetting.DPI._125_: return Resources.ClosePosition125;
                        case DisplaySetting.DPI._150_: return Resources.ClosePosition150;
                        case DisplaySetting.DPI._175_: return Resources.ClosePosition175;
                        case DisplaySetting.DPI._200_: return Resources.ClosePosition200;
                        case DisplaySetting.DPI._225_: return Resources.ClosePosition225;
                        case DisplaySetting.DPI._250_: return Resources.ClosePosition250;
                        case DisplaySetting.DPI._300_: return Resources.ClosePosition300;
                        case DisplaySetting.DPI._350_: return Resources.ClosePosition350;
                        // A DPI value with no case yields null, which sends GetCachedImage to the
                        // _100_ entry.
                        default: return null;
                    }
                });
            }
        }
        public static System.Drawing.Bitmap Pause
        {
        	get
        	{
        		// Pause, Resume, strategy and symbol repeat this pattern, each with its own cache,
        		// so an image cached for one property never serves another.
        		return GetCachedImage(_pauseDPICache, dpi =>
        		{
        		    switch (dpi)
        		    {
        		        case DisplaySetting.DPI._100_: return Resources.Pause100;
        		        case DisplaySetting.DPI._125_: return Resources.Pause125;
        		        case DisplaySetting.DPI._150_: return Resources.Pause150;
        		        case DisplaySetting.DPI._175_: return Resources.Pause175;
        		        case DisplaySetting.DPI._200_: return Resources.Pause200;
        		        case DisplaySetting.DPI._225_: return Resources.Pause225;
        		        case DisplaySetting.DPI._250_: return Resources.Pause250;
        		        case DisplaySetting.DPI._300_: return Resources.Pause300;
        		        case DisplaySetting.DPI._350_: return Resources.Pause350;
        		        default: return null;
        		    }
        		});
        	}
        }
        public static System.Drawing.Bitmap Resume
        {
        	get
        	{
        		return GetCachedImage(_resumeDPICache, dpi =>
        		{
        		    switch (dpi)
        		    {
        		        case DisplaySetting.DPI._100_: return Resources.Resume100;
        		        case DisplaySetting.DPI._125_: return Resources.Resume125;
        		        case DisplaySetting.DPI._150_: return Resources.Resume150;
        		        case DisplaySetting.DPI._175_: return Resources.Resume175;
        		        case DisplaySetting.DPI._200_: return Resources.Resume200;
        		        case DisplaySetting.DPI._225_: return Resources.Resume225;
        		        case DisplaySetting.DPI._250_: return Resources.Resume250;
        		        case DisplaySetting.DPI._300_: return Resources.Resume300;
        		        case DisplaySetting.DPI._350_: return Resources.Resume350;
        		        default: return null;
        		    }
        		});
        	}
        }
		public static System.Drawing.Bitmap strategy
		{
			get
			{
				return GetCachedImage(_strategyDPICache, dpi =>
				{
				    switch (dpi)
				    {
				        case DisplaySetting.DPI._100_: return Resources.strategy100;
				        case DisplaySetting.DPI._125_: return Resources.strategy125;
				        case DisplaySetting.DPI._150_: return Resources.strategy150;
				        case DisplaySetting.DPI._175_: return Resources.strategy175;
				        case DisplaySetting.DPI._200_: return Resources.strategy200;
				        case DisplaySetting.DPI._225_: return Resources.strategy225;
				        case DisplaySetting.DPI._250_: return Resources.strategy250;
				        case DisplaySetting.DPI._300_: return Resources.strategy300;
				        case DisplaySetting.DPI._350_: return Resources.strategy350;
				        default: return null;
				    }
				});
			}
		}
		public static System.Drawing.Bitmap symbol
		{
			get
			{
				return GetCachedImage(_symbolDPICache, dpi =>
				{
				    switch (dpi)
				    {
				        case DisplaySetting.DPI._100_: return Resources.symbol100;
				        case DisplaySetting.DPI._125_: return Resources.symbol125;
				        case DisplaySetting.DPI._150_: return Resources.symbol150;
				        case DisplaySetting.DPI._175_: return Resources.symbol175;
				        case DisplaySetting.DPI._200_: return Resources.symbol200;
				        case DisplaySetting.DPI._225_: return Resources.symbol225;
				        case DisplaySetting.DPI._250_: return Resources.symbol250;
				        case DisplaySetting.DPI._300_: return Resources.symbol300;
				        case DisplaySetting.DPI._350_: return Resources.symbol350;
				        default: return null;
				    }
				});
			}
		}
    }
}
