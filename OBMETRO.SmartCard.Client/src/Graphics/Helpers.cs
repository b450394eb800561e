/*
 * Provides static GDI+ helpers for the smart-card client: loading images and icons from embedded
 * resources, scaling, rotating and compressing bitmaps, compositing images and icons, per-pixel
 * colour changes, and drawing text, shapes and QR codes onto a caller's Graphics. The static
 * constructor fills a set of shared status colours and an alpha, first from built-in defaults and
 * then from the ColourConfig section. DrawStatiiOnIcon reads them to paint two status bars onto an
 * icon, and the Colours property can replace them at any time. Each drawing routine that takes a
 * SizeF scaler multiplies its destination coordinates and sizes by it, truncates to int and calls
 * its unscaled twin. The returned bitmaps and icons are new objects for the caller to dispose,
 * except that DrawStatiiOnIcon hands back its input icon when drawing fails; ImageInRoundRectangle
 * disposes the image it is given.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using OBMETRO.Tracing;
using System.IO;
using System.ComponentModel;
using OBMETRO.SmartCard.Client.Plugins;
using System.Configuration;

namespace OBMETRO.SmartCard.Client.Graphics
{
	using Graphics = System.Drawing.Graphics;

	/// <summary>
	/// A stateless toolbox apart from the status colour fields, which the static constructor sets
	/// before any member can be used.
	/// </summary>
	[Description("Some methods for processing Graphics and doing Graphical tasks.")]
	public static class Helpers
	{
		/// <summary>
		/// The raster-operation code is declared as Int32 here; the public overload below takes a
		/// uint and casts it, so the two overloads differ only in that last parameter.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "BitBlt")]
		private static extern bool BitBlt(IntPtr hdcDest, int nXDest,
		                                 int nYDest, int nWidth, int nHeight,
		                                 IntPtr hdcSrc, int nXSrc, int nYSrc,
		                                 Int32 dwRop);
		[DllImport("User32.dll", EntryPoint = "GetDC")]
		private static extern IntPtr GetDC(IntPtr hWnd);
		[DllImport("User32.dll", EntryPoint = "ReleaseDC")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		public static int SRCCOPY = 13369376;
		
		//Application-wide colours for use in status indicators
		private static string S_C_RED		= "FFFF0000#";
        private static string S_C_GREEN		= "FF90EE90#";
        private static string S_C_YELLOW	= "FFFFFF00#";
        private static string S_C_GRAY		= "FF808080#";
		
        /// <summary>
        /// Eight fields of eight hex digits (AARRGGBB), each ending in '#', and then one hex alpha
        /// with no trailing '#'. They are read in the order offline, online, retrying, disabled,
        /// started, stopped, loaded, init, then the transparency. A configured list must keep this
        /// order.
        /// </summary>
        private static string S_COLOURS		= S_C_RED + S_C_GREEN + S_C_YELLOW + S_C_GRAY + S_C_GREEN + S_C_RED + S_C_RED + S_C_YELLOW + "DC";

        /// <summary>
        /// Written only by SetColours, from the field of the same position in the '#'-separated
        /// list; read by DrawStatiiOnIcon, which replaces each colour's own alpha with
        /// TRANSPARENCY.
        /// </summary>
        private static Color C_OFFLINE;
        private static Color C_ONLINE;
        private static Color C_RETRYING;
        private static Color C_DISABLED;
        private static Color C_STARTED;
        private static Color C_STOPPED;
        private static Color C_LOADED;
        private static Color C_INIT;
        /// <summary>
        /// The alpha (0 to 255) given to every status bar; it comes from the ninth list field, so a
        /// field of "FF" makes the bars opaque.
        /// </summary>
        private static int TRANSPARENCY = 220;
		
		/// <summary>
		/// The defaults are applied first, so if the config section is missing, empty or fails to
		/// load, the status colours still hold usable values.
		/// </summary>
		private static void ReadSettings()
		{
			SetColours(S_COLOURS); //set defaults

			try
			{
				// GetSection returns null when no ColourConfig section exists; the cast and any
				// load error are caught below and leave the defaults in place.
				OBMETRO.SmartCard.Client.Graphics.Config cfg = (OBMETRO.SmartCard.Client.Graphics.Config)ConfigurationManager.GetSection("ColourConfig");
				if (cfg != null && !string.IsNullOrEmpty(cfg.Colours))
					SetColours(cfg.Colours);
			}
			catch{}
		}
		
		/// <summary>
		/// Reading gives back the list last applied; writing re-parses it at once into the colour
		/// fields.
		/// </summary>
		public static string Colours
		{
			get { return S_COLOURS; }
			set
			{
				SetColours(value);
			}
		}
		
		/// <summary>
		/// Split on '#' turns the default list into nine parts, with the alpha last. A list with
		/// fewer than nine parts throws IndexOutOfRangeException, and any parts beyond the ninth
		/// are ignored.
		/// </summary>
		private static void SetColours(string colourList)
		{
			S_COLOURS = colourList;
			//Pull the colours into their respective vars...
            string[] cs = colourList.Split('#');

            // HexNumber parsing of eight digits with the top bit set gives a negative int, and
            // FromArgb reads it as the same 32-bit ARGB value, so alpha stays in the high byte.
            C_OFFLINE = Color.FromArgb(int.Parse(cs[0], System.Globalization.NumberStyles.HexNumber));
            C_ONLINE = Color.FromArgb(int.Parse(cs[1], System.Globalization.NumberStyles.HexNumber));
            C_RETRYING = Color.FromArgb(int.Parse(cs[2], System.Globalization.NumberStyles.HexNumber));
            C_DISABLED = Color.FromArgb(int.Parse(cs[3], System.Globalization.NumberStyles.HexNumber));
            C_STARTED = Color.FromArgb(int.Parse(cs[4], System.Globalization.NumberStyles.HexNumber));
			C_STOPPED = Color.FromArgb(int.Parse(cs[5], System.Globalization.NumberStyles.HexNumber));
			C_LOADED = Color.FromArgb(int.Parse(cs[6], System.Globalization.NumberStyles.HexNumber));
			C_INIT = Color.FromArgb(int.Parse(cs[7], System.Globalization.NumberStyles.HexNumber));
			// Parsed as hex, so a field of "80" gives 128.
			TRANSPARENCY = int.Parse(cs[8], System.Globalization.NumberStyles.HexNumber);
		}
		
		
		/// <summary>
		/// Runs once before the first access to any member, so the colour fields are set before
		/// DrawStatiiOnIcon can read them.
		/// </summary>
		static Helpers()
		{
			ReadSettings();
		}
		
		/// <summary>
		/// An unchecked cast keeps the uint's bit pattern, so raster codes above int.MaxValue reach
		/// the native call unchanged.
		/// </summary>
		[Description("Use the GDI32 BitBlt mathod.")]
		public static bool BitBlt(IntPtr hdcDest,int nXDest,int nYDest,int nWidth,int nHeight,IntPtr hdcSrc,int nXSrc,int nYSrc, uint dwRop)
		{
			// simply wrap the external call
			return BitBlt(hdcDest,nXDest,nYDest,nWidth,nHeight,hdcSrc,nXSrc,nYSrc,(int)dwRop);
		}

        //find a resource in the assembly
        private static string FindResource(Assembly assembly, string lookingFor)
        {
            // Matching is a case-insensitive substring test on the full manifest name (which
            // includes the namespace prefix), and the first match in enumeration order wins; null
            // when nothing matches.
            foreach (var r in assembly.GetManifestResourceNames())
                if (r.ToLower().Contains(lookingFor.ToLower()))
                    return r;
            return null;
        }

        /// <summary>
        /// Writes AARRGGBB with two upper-case hex digits each, e.g. A 255, R 16, G 32, B 0 gives
        /// "FF102000", the same digit layout as a Colours field without its '#'.
        /// </summary>
        public static string ColourToRGBHex(Color color)
        {
            return color.A.ToString("X2") + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

		[Description("Loads an Icon from and named resource.")]
		public static Icon IconFromResource(Assembly assembly, string resourceName)
		{
            // Returns null when no resource name contains the text or when no stream is returned;
            // the stream stays open because the Icon is built from it.
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                Stream resource = assembly.GetManifestResourceStream(sFound);
                if (resource != null)
                    return new Icon(resource);
            }
			return null;
		}

        [Description("Loads an Image from and named resource.")]
        public static Bitmap ImageFromResource(Assembly assembly, string resourceName)
        {
            // Same lookup as IconFromResource; a Bitmap made from a stream relies on that stream
            // for its lifetime, so it is not closed here.
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                Stream resource = assembly.GetManifestResourceStream(sFound);
                if (resource != null)
                    return new Bitmap(resource);
            }
            return null;
        }

        [Description("Loads an Image from a named resource and resizes it to fit the control.")]
        public static Bitmap ImageFromResource(Assembly assembly, string resourceName, Control img)
        {
            // Null comes back when the resource is missing; with a null control the full-size
            // bitmap is returned unchanged.
            Bitmap bmp = null;
            string sFound = FindResource(assembly, resourceName);
            if (!string.IsNullOrEmpty(sFound))
            {
                Stream resource = assembly.GetManifestResourceStream(sFound);
                if (resource != null)
                    bmp = new Bitmap(resource);
            }

            if (img != null && bmp != null)
            {
                // The resource bitmap is stretched to the control's client size without keeping
                // its aspect ratio; the full-size one is done with then.
                Bitmap resized = ResizeBitmap(bmp, img.ClientSize.Width, img.ClientSize.Height);
                bmp.Dispose();
                return resized;
            }

            return bmp;
        }

        /// <summary>
        /// Start JPEG quality and the smallest width and height the shrinking loop will scale down
        /// to.
        /// </summary>
        private static int START_QUALITY = 95;
        private static int MIN_WIDTH = 75;
        private static int MIN_HEIGHT = 100;
        /// <summary>
        /// Shrinks an encoded image toward maxBytes: first by scaling in 5% steps, then by lowering
        /// JPEG quality. If the picture already starts below 75 wide or 100 high and fits in
        /// maxBytes, the input bytes come back as they are, in their own format; otherwise the
        /// result is JPEG.
        /// </summary>
        public static byte[] ResizeImageTo(byte[] picture, int maxBytes)
        {
            int quality = START_QUALITY; //this is actually quality from 0 to 100 where 100 is no comppression
            ImageCodecInfo myImageCodecInfo = null;
            // Picks the first installed encoder whose MIME type is image/jpeg, compared
            // case-insensitively.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < codecs.Length; j++)
            {
                if (codecs[j].MimeType.Equals("image/jpeg", StringComparison.OrdinalIgnoreCase))
                {
                    myImageCodecInfo = codecs[j];
                    break;
                }
            }

            // One quality parameter, at 95 to begin with; the scaling loop saves every step with
            // it.
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);

            // This stream also counts as the result when no scaling happens, so its length is the
            // input length in the size check after the loop.
            MemoryStream ms = new MemoryStream(picture);
            Bitmap sourceToScale = new Bitmap(ms);

            //Scale image by 5% until it's small enough or at minWidth x Min Height
            bool isMinSize = (sourceToScale.Width < MIN_WIDTH || sourceToScale.Height < MIN_HEIGHT);
            // When the image starts at or above the minimum size, it is scaled at least once
            // before the size is checked, even if it already fits.
            while (!isMinSize)
            {
                Bitmap scaled = ScaleBitmap(sourceToScale, .95f, .95f);
                sourceToScale.Dispose();
                sourceToScale = scaled;

                ms.Close();
                ms = new MemoryStream(); //reset it
                sourceToScale.Save(ms, myImageCodecInfo, myEncoderParameters); //save it as result

                // Stops once the JPEG fits or either side has dropped below its minimum. From
                // 200x300, steps go 190x285, 180x270, 171x256, each truncated; at most 100 *
                // 0.95^n must stay at or above 100 in height, so a 120-high image stops after four
                // steps at 97 high.
                isMinSize = !((ms.Length > maxBytes && sourceToScale.Width >= MIN_WIDTH) && sourceToScale.Height >= MIN_HEIGHT);
            }

            //now if it is still too big, we must compress it more
            bool isSmall = ms.Length <= maxBytes;
            // If the image is still too large, it is re-encoded with quality falling by 5 each
            // pass. The first pass repeats quality 95, and quality 0 is the last try.
            while (!isSmall)
            {
                ms.Close();
                ms = new MemoryStream(); //reset it

                myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                sourceToScale.Save(ms, myImageCodecInfo, myEncoderParameters); //save it as result

                isSmall = ms.Length <= maxBytes || quality <= 0;
                quality -= 5;
            }

            // ToArray copies the written bytes even after the stream is closed, but every path
            // here ends with an open stream anyway.
            return ms.ToArray();
        }
		
		[Description("Scale a Bitmap by an x-factor and a y-factor.")]
		public static Bitmap ScaleBitmap(Bitmap inputBmp, double xScaleFactor, double yScaleFactor)
		{
            // New size is truncated, e.g. 101 * 0.95 = 95.95 gives 95; the pixel format is the
            // source's.
            Bitmap outputBmp = new Bitmap((int)(inputBmp.Size.Width * xScaleFactor), (int)(inputBmp.Size.Height * yScaleFactor), inputBmp.PixelFormat);
			Graphics g = System.Drawing.Graphics.FromImage(outputBmp);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // The world scale shrinks the full-size source rectangle drawn next so that it lands
            // exactly on the smaller bitmap.
            g.ScaleTransform((float)xScaleFactor, (float)yScaleFactor);

            System.Drawing.Rectangle srcArea = new System.Drawing.Rectangle(0, 0, inputBmp.Size.Width, inputBmp.Size.Height);
            g.DrawImage(inputBmp, srcArea, srcArea, System.Drawing.GraphicsUnit.Pixel);
			g.Dispose();
			
			// A copy is re-encoded in the source's RawFormat; the intermediate bitmap is done with
			// then.
			Bitmap converted = ConvertBitmap(outputBmp, inputBmp.RawFormat);
			outputBmp.Dispose();
			return converted;
		}
			
		[Description("Convert a Bitmap into an Bitmap of the desired format.")]
		public static Bitmap ConvertBitmap(Bitmap inputBmp, System.Drawing.Imaging.ImageFormat destFormat)
		{
			// ImageFormat equality compares the format GUIDs; a matching format yields a clone,
			// otherwise the bitmap is round-tripped through an encoded stream.
			if (inputBmp.RawFormat.Equals(destFormat))
			{
				return (Bitmap)inputBmp.Clone();
			}
			else
			{
				// The stream is kept open on purpose because the new Bitmap reads from it for as
				// long as it exists.
				System.IO.Stream stream = new System.IO.MemoryStream();
				inputBmp.Save(stream, destFormat);
				
				Bitmap outputBmp = new Bitmap(stream);
				return outputBmp;
			}
		}
		
		[Description("Resize a Bitmap to the passed size.")]
		public static Bitmap ResizeBitmap(Bitmap inputBmp, int imgWidth, int imgHeight)
		{
			// Stretches to exactly the given size with no aspect-ratio handling; the result uses
			// the default 32-bit ARGB format.
			Bitmap outputBmp = new Bitmap(imgWidth, imgHeight);
			Graphics g = System.Drawing.Graphics.FromImage(outputBmp);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.DrawImage(inputBmp, new System.Drawing.Rectangle(0, 0, imgWidth, imgHeight));
			g.Dispose();
			return outputBmp;
		}

		[Description("Draw an Image in a Rounded Rectangle.")]
        public static Image ImageInRoundRectangle(Image image, int radius, Color lineColor)
		{
            if (image == null) return null;

			// An even radius keeps radius / 2 exact for the strips below, e.g. 7 becomes 8 and the
			// strips are 4 high.
			if(radius % 2 != 0)
                radius++;

            // The using block disposes the caller's image before returning, so the caller must not
            // use it afterwards; only the new bitmap survives.
            using (Image img = image)
            {
                var bitmap = new Bitmap(img.Width, img.Height);
                var graphics = Graphics.FromImage(bitmap);
                
                //Prepare, clear and setup graphics
                graphics.Clear(Color.Transparent);
                // A TextureBrush tiles from the origin, so every filled shape shows the image
                // pixels at its own position and the shapes together rebuild the picture.
                var brush = new TextureBrush(img);
                var rectangle = new Rectangle(0, 0, img.Width, img.Height);

                //Use old SmoothingMode becuase it's faster, hacky but simple fix for corners
                var oldSmoothingMode = graphics.SmoothingMode;
                graphics.SmoothingMode = SmoothingMode.HighSpeed;

                //Fill pie to make rounded corners
                graphics.FillPie(brush, rectangle.X, rectangle.Y, radius, radius, 180, 90);
                // Each corner is a quarter pie whose bounding box is radius wide, so radius acts
                // as the corner circle's diameter. For 100x60 with radius 20, the boxes sit at
                // (0,0), (80,0), (0,40) and (80,40).
                graphics.FillPie(brush, rectangle.X + rectangle.Width - radius, rectangle.Y, radius, radius, 270, 90);
                graphics.FillPie(brush, rectangle.X, rectangle.Y + rectangle.Height - radius, radius, radius, 90, 90);
                graphics.FillPie(brush, rectangle.X + rectangle.Width - radius, rectangle.Y + rectangle.Height - radius, radius, radius, 0, 90);

                //Fill middle rectangles to make rounded
                graphics.FillRectangle(brush, rectangle.X + radius / 2, rectangle.Y, rectangle.Width - radius, radius / 2);
                // With the same 100x60 and radius 20: a top strip from x 10 to 90 and y 0 to 10,
                // this full-width band from y 10 to 50, and a bottom strip from y 50 to 60, which
                // meet the pies with no gaps.
                graphics.FillRectangle(brush, rectangle.X, rectangle.Y + radius / 2, rectangle.Width, rectangle.Height - radius);
                graphics.FillRectangle(brush, rectangle.X + radius / 2, rectangle.Y + rectangle.Height - radius / 2, rectangle.Width - radius, radius / 2);

                //Reset SmoothingMode and create path for line drawing
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // RoundedRectangle.Create supplies the border path from the same rectangle and
                // radius; it is disposed below with the other GDI objects.
                var path = RoundedRectangle.Create(rectangle, radius);

                //Draw rounded border
                var pen = new Pen(lineColor, 1f);
                graphics.DrawPath(pen, path);

                //Restore SmoothingMode and dispose exteria
                graphics.SmoothingMode = oldSmoothingMode;
                graphics.Dispose();
                brush.Dispose();
                pen.Dispose();
                path.Dispose();

                return bitmap;
            }
		}
		
		[Description("Join two Images to make one. The join can be on any edge in relation to the first Image passed.")]
		public static System.Drawing.Image JoinImages(System.Drawing.Image img1, System.Drawing.Image img2, FlowDirection direction)
		{
			//Determine joined image dimensions
			int finalWidth = img1.Width;
			// These defaults, and positions of (0,0) for both images, are what an unlisted
			// direction produces; FlowDirection has exactly the four listed values.
			int finalHeight = img1.Height;
			Point img1Pos = new Point(0, 0);
			Point img2Pos = new Point(0, 0);
			
			// Sizes add along the join direction; the other dimension is the larger of the two,
			// and the smaller image is centred on it below.
			switch(direction)
			{
				// Example: img1 100x50 joined LeftToRight with img2 40x80 gives a 140x80 result.
				case FlowDirection.LeftToRight:
					finalWidth = img1.Width + img2.Width;
					finalHeight = Math.Max(img1.Height, img2.Height);
					break;
				case FlowDirection.RightToLeft:
					finalWidth = img2.Width + img1.Width;
					finalHeight = Math.Max(img1.Height, img2.Height);
					break;
				case FlowDirection.BottomUp:
					finalHeight = img1.Height + img2.Height;
					finalWidth = Math.Max(img1.Width, img2.Width);
					break;
				case FlowDirection.TopDown:
					finalHeight = img1.Height + img2.Height;
					finalWidth = Math.Max(img1.Width, img2.Width);
					break;
			}
			
			//Determine image positions:
			switch(direction)
			{
				// Continuing the example, img1 sits at (0,15) and img2 at (100,0); an odd
				// difference loses its half pixel to integer division.
				case FlowDirection.LeftToRight:
					img1Pos = new Point(0, (finalHeight - img1.Height) / 2);
					img2Pos = new Point(img1.Width, (finalHeight - img2.Height) / 2);
					break;
				case FlowDirection.RightToLeft:
					img1Pos = new Point(img2.Width, (finalHeight - img1.Height) / 2);
					img2Pos = new Point(0, (finalHeight - img2.Height) / 2);
					break;
				case FlowDirection.TopDown:
					img1Pos = new Point((finalWidth - img1.Width) / 2, 0);
					img2Pos = new Point((finalWidth - img2.Width) / 2, img1.Height);
					break;
				case FlowDirection.BottomUp:
					img1Pos = new Point((finalWidth - img1.Width) / 2, img2.Height);
					img2Pos = new Point((finalWidth - img2.Width) / 2, 0);
					break;
			}
			
			//Create final image
			Bitmap theMergedImage = new Bitmap(finalWidth, finalHeight);
			
			//Merge the two pictures into one
			using (Graphics gr = Graphics.FromImage(theMergedImage))
			{
				// DrawImageUnscaled draws at each image's own size; the caller keeps and disposes
				// both inputs.
				gr.DrawImageUnscaled(img1, img1Pos);
				gr.DrawImageUnscaled(img2, img2Pos);
			}
			return theMergedImage; //And return it!
		}		

		[Description("Draw a string into a Graphics object at any angle.")]
		public static void DrawRotatedString(Graphics g, string text, Font font, Brush br, Rectangle rect, StringFormat format, float angle)
		{
			// middle of rectangle
			Point point = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
			// The caller's own transform comes back at the end.
			GraphicsState state = g.Save();

			// Set Rotate point for all next transformations
			g.TranslateTransform(point.X, point.Y);
			
			// Rotate
			g.RotateTransform(angle);
			
			// Calculate new offset - as we rotate, our offset changes as well
			rect.Offset(-point.X, -point.Y);

			// Rectangle is a struct, so the Offset above changed only this copy: (10,20,100,40)
			// with centre (60,40) becomes (-50,-20,100,40), centred on the rotated origin.
			g.DrawString(text, font, br, rect, format);
			
			// Reset rotation
			g.Restore(state);

		}

		[Description("Draw the text as a Watermark to a Bitmap with a certain text size.")]
		public static void ApplyWatermark(Bitmap bmp, string waterMarkText, int fontSize)
		{
			if (bmp == null) return;
			if (string.IsNullOrEmpty(waterMarkText)) return;

			// Draws in place on the caller's bitmap; null bitmaps and empty text return without
			// drawing.
			Graphics g = Graphics.FromImage (bmp);
			
			Font waterMarkFont = new Font("arial", fontSize, FontStyle.Bold);
			SizeF sf = g.MeasureString(waterMarkText, waterMarkFont);

			// The text's vertical centre lands on the middle row: a 200-high bitmap and 30-high
			// text give y_offset 100 and y = 85.
			int y_offset = (int)(bmp.Height * 0.5);
			float y = bmp.Height - y_offset - (sf.Height / 2);
			float x = bmp.Width / 2;
			
			
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			
			SolidBrush backBrush = new SolidBrush(Color.FromArgb(75, 0, 0, 0));
			
			// A translucent black copy offset by one pixel down and right acts as a shadow; both
			// layers use alpha 75, and centre alignment centres the text on x.
			g.DrawString(waterMarkText, waterMarkFont, backBrush, new PointF(x + 1, y + 1), format);
			
			SolidBrush frontBrush = new SolidBrush(Color.FromArgb(75, 255, 255, 255));
			
			g.DrawString(waterMarkText, waterMarkFont, frontBrush, new PointF(x, y), format);

			g.Dispose ();
			waterMarkFont.Dispose();
			format.Dispose();
			backBrush.Dispose();
			frontBrush.Dispose();
		}

		[Description("Draw the text as a Watermark to a Bitmap with a default text size.")]
		public static void ApplyWatermark(Bitmap bmp, string waterMarkText)
		{
			ApplyWatermark(bmp, waterMarkText, 20);
		}
		
		[Description("Clear a section of a Bitmap with a color.")]
		public static void BlankSection(Bitmap bmp, Rectangle area, Color color)
		{
			// Null bitmaps and areas with zero or negative width or height are ignored.
			if(bmp != null && area.Height > 0 && area.Width > 0)
			{
				Graphics g = Graphics.FromImage (bmp);
				Brush brush = new SolidBrush(color);
				g.FillRectangle(brush, area);
				
				g.Dispose ();
			}
		}
		
		public static Size AdjustImageSize(Size max, Size img)
		{
			// Scales img by the smaller ratio so that it fits inside max while keeping its aspect
			// ratio, growing or shrinking it. Example: max 200x100 and img 400x100 give ratios 0.5
			// and 1, so 200x50. A zero img side throws DivideByZeroException because decimal
			// division is used.
			decimal widthRatio = (decimal)max.Width / (decimal)img.Width;
			decimal heightRatio = (decimal)max.Height / (decimal)img.Height;
			decimal minRatio = Math.Min(widthRatio, heightRatio);
			return new Size((int)((decimal)img.Width * minRatio),(int)((decimal)img.Height * minRatio));
		}
		
		public static Rectangle AdjustImagePosition(Rectangle original, Size newSize)
		{
			// Centres newSize within original: (0,0,200,100) with 200x50 gives (0,25,200,50). Odd
			// deltas lose half a pixel, and a larger newSize gives negative offsets.
			int widthDelta = original.Width - newSize.Width;
			int heightDelta = original.Height - newSize.Height;
			
			int newX = original.X + (widthDelta / 2);
			int newY = original.Y + (heightDelta / 2);
			return new Rectangle(newX, newY, newSize.Width, newSize.Height);
		}
		
		[Description("Reduce a rectangle by a given number of pixels.")]
		public static Rectangle ShrinkRectangle(Rectangle original, int pixels)
		{
			// Insets each side: (10,10,100,50) shrunk by 5 gives (15,15,90,40); a negative value
			// grows it, and too large a value gives a negative width or height.
			return new Rectangle(original.X + pixels, original.Y + pixels, original.Width - (pixels * 2), original.Height - (pixels * 2));
		}
		
		[Description("Get a section of a Image as a Bitmap.")]
		public static Bitmap CopyBitmap(Image source, Rectangle part)
		{
			// The result is part-sized, and the pixels of source inside part are drawn at its
			// origin at one-to-one scale.
			Bitmap retVal = new Bitmap(part.Width, part.Height);
			Graphics g = System.Drawing.Graphics.FromImage(retVal);
            g.DrawImage(source, 0, 0, part, GraphicsUnit.Pixel);
			g.Dispose();
			
			return retVal;
		}
		
		[Description("Draw an Image into an Icon.")]
		public static Icon MergeImageIntoIcon(Icon icon, System.Drawing.Image image)
		{
			// The image is stretched over the whole icon area and drawn on top of it.
			Bitmap retVal = new Bitmap(icon.Width, icon.Height);
			
			using (Graphics g = Graphics.FromImage(retVal))
			{
				g.DrawIcon(icon, 0, 0);
				g.DrawImage(image, 0, 0, icon.Width, icon.Height);
			}
			
			// GetHicon makes an unmanaged icon handle, and Icon.FromHandle does not take ownership
			// of it; the bitmap is done with once the handle is made.
			Icon merged = Icon.FromHandle(retVal.GetHicon());
			retVal.Dispose();
			return merged;
		}
		
		[Description("Convert an Icon into an Image.")]
		public static Image ImageFromIcon(Icon icon)
		{
			Bitmap bmp = new Bitmap(icon.Width, icon.Height);
			
			using (Graphics g = Graphics.FromImage(bmp))
			{	
				// DrawIconUnstretched keeps the icon's own pixel size instead of scaling it into
				// the rectangle.
				g.DrawIconUnstretched(icon, new Rectangle(0,0,icon.Width, icon.Height));
			}
			
			return bmp;
		}
		
		[Description("Greyscale a Bitmap.")]
		public static Bitmap ConvertToGrayscale(Bitmap source)
		{
			// Reads and writes one pixel at a time; the result is opaque, since the source alpha
			// is dropped.
			Bitmap bmp = new Bitmap(source.Width, source.Height);
			for(int y = 0; y < bmp.Height; y++)
			{
				for(int x = 0; x < bmp.Width; x++)
				{
				    Color clr = source.GetPixel(x, y);
				    // The weights sum to 1, so white stays at 255; pure red gives 255 * 0.3 =
				    // 76.5, truncated to 76.
				    int gray = (int)(clr.R * 0.3 + clr.G * 0.59 + clr.B * 0.11);
				    bmp.SetPixel(x, y, Color.FromArgb(gray, gray, gray));
				}
			}
			return bmp;
		}
		
		[Description("Draw two status sub-icons into an Icon.")]
		public static Icon DrawStatiiOnIcon(Icon icon, ServiceStatus svcStatus, OnlineStatus onlineStatus)
		{
			try
			{
				Brush statusBrush = null;
				
				// Each bar is 14x6 pixels, drawn at (1,25) and (17,25), that is rows 25 to 30,
				// over a copy of the icon at its own size.
				Bitmap bmp = new Bitmap(icon.Width, icon.Height);
				
				//Draw Service status icon
				Point ssLocation = new Point(1, 25);
				
				//Draw Org status icon
				Point orgLocation = new Point(17, 25);
				
				Size statusSize = new Size(14, 6);
				
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.DrawIcon(icon, 0, 0);
					var oldSmoothingMode = g.SmoothingMode;
					g.SmoothingMode = SmoothingMode.HighSpeed;
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					
					//SERVICE STATUS
					switch(svcStatus)
					{
							// Running uses the online colour; Stopped shares C_STOPPED with the
							// organisation bar.
							case ServiceStatus.Initialising:
								statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_INIT));
								break;
							case ServiceStatus.Loaded:
								statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_LOADED));
								break;
							case ServiceStatus.Running:
								statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_ONLINE));
								break;
							case ServiceStatus.Stopped:
								statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_STOPPED));
								break;
							// Any other service state fills with fully transparent colour, which
							// leaves that part of the icon unchanged.
							default:
								statusBrush = new SolidBrush(Color.Transparent);
								break;
					}
					g.FillRectangle(statusBrush, new Rectangle(ssLocation, statusSize));
					statusBrush.Dispose();
					
					//ORGANISATION STATUS
					try
					{	
						// The inner catch means a failure here still keeps the already drawn
						// service bar.
						switch(onlineStatus)
						{
								case OnlineStatus.Disabled:
									statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_DISABLED));
									break;
								case OnlineStatus.Online:
									statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_ONLINE));
									break;
								case OnlineStatus.Offline:
									statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_OFFLINE));
									break;
								case OnlineStatus.Retrying:
									statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_RETRYING));
									break;
								case OnlineStatus.Started:
									statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_STARTED));
									break;
								case OnlineStatus.Stopped:
									statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_STOPPED));
									break;
								// Any other online state is drawn with the retrying colour.
								default:
									statusBrush = new SolidBrush(Color.FromArgb(TRANSPARENCY, C_RETRYING));
									break;
						}
						g.FillRectangle(statusBrush, new Rectangle(orgLocation, statusSize));
						statusBrush.Dispose();
					}
					catch{}
				}
				
				// The Icon wraps a new unmanaged handle made from the bitmap, so the bitmap can be
				// disposed right after.
				Icon drawn = Icon.FromHandle(bmp.GetHicon());
				bmp.Dispose();
				return drawn;
			}
			catch
			{
				// Any failure, such as a TRANSPARENCY value outside 0 to 255, hands back the
				// original icon undrawn.
				return icon;
			}
		}
		
		[Description("Sum an array of points.")]
		public static Point AddPoints(params object[] points)
		{
			// Each argument is checked before summing, so a bad one throws ArgumentException with
			// no partial result; a null argument also fails the test, and no arguments give (0,0).
			foreach(var p in points)
				if(!(p is Point))
					throw new ArgumentException("One or more of the params is not a Point");
			
			
			Point retVal = new Point(0, 0);
			
			// The sums are unchecked int additions and wrap on overflow.
			foreach(Point p in points)
			{
				retVal.X += p.X;
				retVal.Y += p.Y;
			}
			
			return retVal;
		}
		
		[Description("Alter the contrast of a Bitmap.")]
		public unsafe static bool Contrast(Bitmap b, sbyte nContrast)
		{
			// Values outside -100 to 100 return false with the bitmap untouched; true means the
			// pixels were changed in place.
			if(nContrast < -100) return false;
			if(nContrast > 100) return false;

			// The factor is squared: 50 gives 1.5 squared, 2.25; -100 gives 0, which sends every
			// channel to 127.5 and stores 127.
			double pixel = 0d, contrast = (100.0 + nContrast) / 100.0;
			
			contrast *= contrast;
			int red = 0, green = 0, blue = 0;

			// Locked as 24-bit RGB, so each pixel is three bytes stored blue, green, red, and the
			// changes go back to the bitmap on UnlockBits.
			BitmapData srcData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

			int stride = srcData.Stride;

			IntPtr scan0 = srcData.Scan0;

			unsafe
			{
				byte* pSrc = (byte*)(void*)scan0;

				// Rows are padded to a multiple of four bytes: 10 pixels use 30 bytes in a 32-byte
				// stride, so 2 bytes are skipped after each row.
				int nOffset = stride - b.Width * 3;
				
				for(int y=0;y < b.Height;++y)
				{
					for(int x=0; x < b.Width; ++x )
					{
						blue = pSrc[0];
						green = pSrc[1];
						red = pSrc[2];

						// Each channel is stretched around mid-grey and clamped. Red 100 at factor
						// 2.25: 0.392 - 0.5 = -0.108, * 2.25 = -0.243, + 0.5 = 0.257, * 255 =
						// 65.6, stored 65; red 200 gives about 290.6, clamped to 255.
						pixel = ((double)(red)) / 255.0;
						pixel -= 0.5;
						pixel *= contrast;
						pixel += 0.5;
						pixel *= 255;
						if(pixel < 0) pixel = 0;
						if(pixel > 255) pixel = 255;
						pSrc[2] = (byte) pixel;


						pixel = ((double)(green)) / 255.0;
						pixel -= 0.5;
						pixel *= contrast;
						pixel += 0.5;
						pixel *= 255;
						if(pixel < 0) pixel = 0;
						if(pixel > 255) pixel = 255;
						pSrc[1] = (byte) pixel;


						pixel = ((double)(blue)) / 255.0;
						pixel -= 0.5;
						pixel *= contrast;
						pixel += 0.5;
						pixel *= 255;
						if(pixel < 0) pixel = 0;
						if(pixel > 255) pixel = 255;
						pSrc[0] = (byte) pixel;

						pSrc += 3;
					}
					pSrc += nOffset;
				}
			}

			b.UnlockBits(srcData);

			return true;
		}
	
		[Description("Draw text autosized into an area of an image (with scaling factors)")]
		public static void DrawTextToImageShrinkWrap(Graphics DestGraphic, string DrawText, string FontName, float FontSize, Brush DrawBrush, int DrawX, int DrawY, int MaxWidth, int MaxHeight, string HAlign, string VAlign, SizeF scaler)
		{
			// The font size follows the height factor only; for example, scaler (2,3) turns
			// position (10,10) into (20,30) and font size 10 into 30.
			DrawTextToImageShrinkWrap(DestGraphic, DrawText, FontName, FontSize * scaler.Height, DrawBrush, (int)(DrawX * scaler.Width), (int)(DrawY * scaler.Height), (int)(MaxWidth * scaler.Width), (int)(MaxHeight * scaler.Height), HAlign, VAlign);
		}

		[Description("Draw text autosized into an area of an image")]
		public static void DrawTextToImageShrinkWrap(Graphics DestGraphic, string DrawText, string FontName, float FontSize, Brush DrawBrush, int DrawX, int DrawY, int MaxWidth, int MaxHeight, string HAlign, string VAlign)
		{
			Font Fnt = new Font(FontName, FontSize);
			// A font name containing "bold" in any case picks the bold style; the name itself is
			// passed on unchanged.
			if (FontName.ToLower().Contains("bold"))
				Fnt = new Font(FontName, FontSize, System.Drawing.FontStyle.Bold);
			
			Rectangle Rect = new Rectangle(DrawX, DrawY, MaxWidth, MaxHeight);
			
			StringFormat Format = new StringFormat();
			Format.FormatFlags = StringFormatFlags.NoClip;
			
			// Alignment words are case-insensitive, and "centre" and "middle" both centre; any
			// other word throws.
			switch (HAlign.ToLowerInvariant())
			{
				case "centre":
					Format.Alignment = StringAlignment.Center;
					break;
				case "middle":
					Format.Alignment = StringAlignment.Center;
					break;
				case "left":
					Format.Alignment = StringAlignment.Near;
					break;
				case "right":
					Format.Alignment = StringAlignment.Far;
					break;
				default:
					throw new Exception("Unknown alignment");
			}
			
			switch (VAlign.ToLowerInvariant())
			{
				case "top":
					Format.LineAlignment = StringAlignment.Near;
					break;
				case "bottom":
					Format.LineAlignment = StringAlignment.Far;
					break;
				case "middle":
					Format.LineAlignment = StringAlignment.Center;
					break;
				case "centre":
					Format.LineAlignment = StringAlignment.Center;
					break;
				default:
					throw new Exception("Unknown alignment");
			}
			
			bool Fits = false;
			int CharactersFitted, LinesFilled;
			// Shrinks the font by 10% per pass, e.g. 20, 18, 16.2, until MeasureString reports
			// that every character fits the rectangle; empty text fits at once.
			while (! Fits)
			{
				DestGraphic.MeasureString(DrawText, Fnt, Rect.Size, Format, out CharactersFitted, out LinesFilled);
				
				if (CharactersFitted == DrawText.Length)
					Fits = true;
				else
					Fnt = new Font(FontName, (float)(Fnt.Size * 0.9), Fnt.Style);
			}
			
			DestGraphic.DrawString(DrawText, Fnt, DrawBrush, Rect, Format);		
		}
		
		[Description("Alter the brightness of a Bitmap.")]
		public static Bitmap AdjustBrightness(Bitmap Image, int Value)
		{
			// This is the same object, not a copy; the source is only read, and the brightened
			// result is a new bitmap.
			Bitmap cloneImage = Image;
            // The value is a fraction of full range: 51 gives 0.2, which adds about 51 to each
            // colour channel before GDI+ clamps it, while a negative value darkens.
            float FinalValue = (float)Value / 255.0f;
			
			Bitmap NewImage = new Bitmap(cloneImage.Width, cloneImage.Height);
			Graphics NewGraphics = Graphics.FromImage(NewImage);
			
			//create the new matrix and set values
            float[][] FloatColorMatrix = {
                                          new float[] {1, 0, 0, 0, 0},
                                          new float[] {0, 1, 0, 0, 0},
                                          new float[] {0, 0, 1, 0, 0},
                                          new float[] {0, 0, 0, 1, 0},
                                          new float[] {FinalValue, FinalValue, FinalValue, 0, 1}
                                      };
	
			//create ColorMatrix using float matrix
			ColorMatrix NewColorMatrix = new ColorMatrix(FloatColorMatrix);
			
			//create imageAttributes and pass ColorMatrix
			ImageAttributes Attributes = new ImageAttributes();
            // The fifth matrix row adds FinalValue to red, green and blue and leaves alpha alone.
            Attributes.SetColorMatrix(NewColorMatrix);
			
			//Now we can redraw the source image onto the new image using the ImageAttributes of the new ColorMatrix
			NewGraphics.DrawImage(cloneImage, new Rectangle(0, 0, cloneImage.Width, cloneImage.Height), 0, 0, cloneImage.Width, cloneImage.Height, GraphicsUnit.Pixel, Attributes);	
		
			//Dispose of objects
            Attributes.Dispose();
			NewGraphics.Dispose();
			
			return NewImage;
		}
		
		[Description("Draws a scaled image onto another image (with scaling factors)")]
		public static void DrawImageToImage(Graphics DestGraphic, Image DrawImage, int SrcX, int SrcY, int SrcWidth, int SrcHeight, int DestX, int DestY, int DestWidth, int DestHeight, bool MaintainSourceAspectRatio, SizeF scaler)
		{
			// Only the destination is scaled; the source rectangle stays in the image's own
			// pixels.
			DrawImageToImage(DestGraphic, DrawImage, SrcX, SrcY, SrcWidth, SrcHeight, (int)(DestX * scaler.Width), (int)(DestY * scaler.Height), (int)(DestWidth * scaler.Width), (int)(DestHeight * scaler.Height), MaintainSourceAspectRatio);
		}

		[Description("Draws a scaled image onto another image")]
		public static void DrawImageToImage(Graphics DestGraphic, Image DrawImage, int SrcX, int SrcY, int SrcWidth, int SrcHeight, int DestX, int DestY, int DestWidth, int DestHeight, bool MaintainSourceAspectRatio)
		{
			int FinalX = DestX;
			int FinalY = DestY;
			int FinalWidth = DestWidth;
			int FinalHeight = DestHeight;
			
			if (MaintainSourceAspectRatio)
			{
				// Aspect is width over height, e.g. 200x100 gives 2; equal aspects skip both
				// branches and draw into the given destination as it is.
				double SrcAspect = (double)(Convert.ToDouble(SrcWidth) / Convert.ToDouble(SrcHeight));
				double DestAspect = (double)(Convert.ToDouble(FinalWidth) / Convert.ToDouble(FinalHeight));
				
				if (SrcAspect > DestAspect)
				{
					//use full width
					FinalWidth = DestWidth;
					FinalX = DestX;
					
					double ScaleRatio = Convert.ToDouble(SrcWidth) / (Convert.ToDouble(DestWidth));
					// Example: source 200x100 into destination 100x100 gives ratio 2, height 50
					// and a y offset of 25. Convert.ToInt32 rounds halves to the nearest even
					// number.
					FinalHeight = Convert.ToInt32(Convert.ToDouble(SrcHeight) / ScaleRatio);
					FinalY = DestY + ((DestHeight - FinalHeight) / 2);
				}
				else if (SrcAspect < DestAspect)
				{
					//use full height
					FinalHeight = DestHeight;
					FinalY = DestY;
					
					double ScaleRatio = Convert.ToDouble(SrcHeight) / (Convert.ToDouble(DestHeight));
					FinalWidth = Convert.ToInt32(Convert.ToDouble(SrcWidth) / ScaleRatio);
					FinalX = DestX + ((DestWidth - FinalWidth) / 2);
				}
			}
			
            DestGraphic.DrawImage(DrawImage, new Rectangle(FinalX, FinalY, FinalWidth, FinalHeight), new Rectangle(SrcX, SrcY, SrcWidth, SrcHeight), GraphicsUnit.Pixel);			
		}
		
		[Description("Draws a line onto another image (with scaling factors)")]
		public static void DrawLineToImage(Graphics destGraphics, int startX, int startY, int endX, int endY, Color color, float thickness, SizeF scaler)
		{
			DrawLineToImage(destGraphics, (int)(startX * scaler.Width), (int)(startY * scaler.Height), (int)(endX * scaler.Width), (int)(endY * scaler.Height), color, thickness);
		}

		[Description("Draws a line onto another image")]
		public static void DrawLineToImage(Graphics destGraphics, int startX, int startY, int endX, int endY, Color color, float thickness)
		{
			// The pen is disposed after each call, so nothing is held between draws.
			using (Pen pen = PenFromColourSize(color, thickness)) destGraphics.DrawLine(pen, startX, startY, endX, endY);
		}
		
		[Description("Draw a rectangle onto another image (with scaling factors)")]
		public static void DrawRectToImage(Graphics destGraphic, int x, int y, int width, int height, Color color, float thickness, SizeF scaler)
		{
			DrawRectToImage(destGraphic, (int)(x * scaler.Width), (int)(y * scaler.Height), (int)(width * scaler.Width), (int)(height * scaler.Height), color, thickness);
		}
		
		[Description("Draw a rectangle onto another image")]
		public static void DrawRectToImage(Graphics destGraphic, int x, int y, int width, int height, Color color, float thickness)
		{
			using (Pen pen = PenFromColourSize(color, thickness)) destGraphic.DrawRectangle(pen, x, y, width, height);
		}
		
		[Description("Draw a filled rectangle onto another image (with scaling factors)")]
		public static void DrawRectToImage(Graphics destGraphic, int x, int y, int width, int height, Color color, Color fill, float thickness, SizeF scaler)
		{
			DrawRectToImage(destGraphic, (int)(x * scaler.Width), (int)(y * scaler.Height), (int)(width * scaler.Width), (int)(height * scaler.Height), color, fill, thickness);
		}
		
		[Description("Draw a filled rectangle onto another image")]
		public static void DrawRectToImage(Graphics destGraphic, int x, int y, int width, int height, Color color, Color fill, float thickness)
		{
			// The fill goes first so that the outline draws on top of it.
			using (Brush brush = new SolidBrush(fill)) destGraphic.FillRectangle(brush, new Rectangle(x, y, width, height));
			using (Pen pen = PenFromColourSize(color, thickness)) destGraphic.DrawRectangle(pen, x, y, width, height);
		}
		
		[Description("Draw a filled circle onto another image (with scaling factors)")]
		public static void DrawCircleToImage(Graphics destGraphic, int x, int y, int xRadius, int yRadius, Color color, Color fill, float thickness, SizeF scaler)
		{
			DrawCircleToImage(destGraphic, (int)(x * scaler.Width), (int)(y * scaler.Height), (int)(xRadius * scaler.Width), (int)(yRadius * scaler.Height), color, fill, thickness);
		}
		
		[Description("Draw a filled circle onto another image")]
		public static void DrawCircleToImage(Graphics destGraphic, int x, int y, int xRadius, int yRadius, Color color, Color fill, float thickness)
		{
			// (x, y) is the centre: centre (50,40) with radii 10 and 5 gives the box
			// (40,35,20,10).
			Rectangle circleArea = new Rectangle(x - xRadius, y - yRadius, 2 * xRadius, 2 * yRadius);
			
			using (Brush brush = new SolidBrush(fill)) destGraphic.FillEllipse(brush, circleArea);
			using (Pen pen = PenFromColourSize(color, thickness)) destGraphic.DrawEllipse(pen, circleArea);
		}
		
		[Description("Draw a filled triangle onto another image (with scaling factors)")]
		public static void DrawTriangleToImage(Graphics destGraphic, int x1, int y1, int x2, int y2, int x3, int y3, Color color, Color fill, float thickness, SizeF scaler)
		{
			DrawTriangleToImage(destGraphic, (int)(x1 * scaler.Width), (int)(y1 * scaler.Height), (int)(x2 * scaler.Width), (int)(y2 * scaler.Height), (int)(x3 * scaler.Width), (int)(y3 * scaler.Height), color, fill, thickness);
		}
		
		[Description("Draw a filled triangle onto another image")]
		public static void DrawTriangleToImage(Graphics destGraphic, int x1, int y1, int x2, int y2, int x3, int y3, Color color, Color fill, float thickness)
		{
			Point[] Points = new Point [4];
			Points[0] = new Point(x1, y1);
			Points[1] = new Point(x2, y2);
			Points[2] = new Point(x3, y3);
			// The closing point repeats the first one; both polygon calls accept it.
			Points[3] = Points[0];
			
			using (Brush brush = new SolidBrush(fill)) destGraphic.FillPolygon(brush, Points, FillMode.Winding);
			using (Pen pen = PenFromColourSize(color, thickness)) destGraphic.DrawPolygon(pen, Points);
		}
		
		[Description("Draw a string of text rotated to the specified angle onto an image (with scaling factors)")]
		public static void DrawTextToImageRotated(Graphics destGraphic, string drawText, string fontName, float fontSize, Brush drawBrush, int drawX, int drawY, int maxWidth, int maxHeight, int rotation, SizeF scaler)
		{
			DrawTextToImageRotated(destGraphic, drawText, fontName, fontSize * scaler.Height, drawBrush, (int)(drawX * scaler.Width), (int)(drawY * scaler.Height), (int)(maxWidth * scaler.Width), (int)(maxHeight * scaler.Height), rotation);
		}

		[Description("Draw a string of text rotated to the specified angle onto an image")]
		public static void DrawTextToImageRotated(Graphics destGraphic, string drawText, string fontName, float fontSize, Brush drawBrush, int drawX, int drawY, int maxWidth, int maxHeight, int rotation)
		{
			// As in the shrink-wrap method, "bold" in the name selects the bold style.
			Font drawFont = new Font(fontName, fontSize);
			if (fontName.ToLower().Contains("bold"))
				drawFont = new Font(fontName, fontSize, FontStyle.Bold);
			
			while (true)
			{
				// Each pass measures on a scratch bitmap the size of the target area, with the
				// destination's page unit and scale, so the measurement matches the final drawing.
				using (Image img = new Bitmap(maxWidth, maxHeight))
				{
					using(Graphics tempGraphic = Graphics.FromImage(img))
					{
						tempGraphic.PageUnit = destGraphic.PageUnit;
						tempGraphic.PageScale = destGraphic.PageScale;
						tempGraphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
						// The scratch origin moves to the area centre and is rotated, the same
						// setup used later on the destination.
						tempGraphic.TranslateTransform(maxWidth / 2, maxHeight / 2);
						tempGraphic.RotateTransform(rotation);
						
						SizeF textSize = tempGraphic.MeasureString(drawText, drawFont);
						
						// the bounds variable contains four points at this stage
						// the corners of the original rectangle before any transformations
						// measureBounds is the bounding rectange after those transformations
						// measureBounds is a large overestimator but gives an acceptable fit
						PointF[] measureBounds = new PointF [4];
						// The corners of the unrotated text box, centred on the origin.
						measureBounds[0] = new PointF(- (textSize.Width / 2), - (textSize.Height / 2));
						measureBounds[1] = new PointF(- (textSize.Width / 2), textSize.Height / 2);
						measureBounds[2] = new PointF(textSize.Width / 2, textSize.Height / 2);
						measureBounds[3] = new PointF(textSize.Width / 2, - (textSize.Height / 2));
						
						// These turn into scratch-bitmap pixel positions after the translate and
						// rotate, from which the extremes are taken.
						tempGraphic.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, measureBounds);
						
						float minX = float.MaxValue;
						float minY = float.MaxValue;
						float maxX = float.MinValue;
						float maxY = float.MinValue;
						
						foreach (PointF point in measureBounds)
						{
							minX = Math.Min(minX, point.X);
							minY = Math.Min(minY, point.Y);
							maxX = Math.Max(maxX, point.X);
							maxY = Math.Max(maxY, point.Y);
						}
						
						PointF diff = new PointF(maxX - minX, maxY - minY);
						
						// MakeRect turns the extremes and their span into integer bounds, rounding
						// outward.
						Rectangle rotatedBounds = MakeRect(new PointF(minX, minY), diff);
						
						// The text is accepted only when the bounds start at non-negative
						// coordinates and are smaller than the area on both axes; otherwise the
						// font shrinks by 5% and the loop measures again.
						if (rotatedBounds.Width < maxWidth &&
						    rotatedBounds.X >= 0 &&
						    rotatedBounds.Height < maxHeight &&
						    rotatedBounds.Y >= 0)
						{
							//Character fits
							break;
						}
						else
						{
							// The smaller font keeps the style picked above.
							drawFont = new Font(fontName, drawFont.Size * 0.95f, drawFont.Style);
						}
					}
				}
			}
			
			// The container, and the saved mode and matrix values restored below, keep this
			// method's transform changes from leaking into the caller's Graphics.
			GraphicsContainer gc = destGraphic.BeginContainer();
			
			InterpolationMode oldIm = destGraphic.InterpolationMode;
			Matrix oldMatrix = destGraphic.Transform;
			SmoothingMode oldSm = destGraphic.SmoothingMode;
			
			destGraphic.InterpolationMode = InterpolationMode.HighQualityBicubic;
			destGraphic.SmoothingMode = SmoothingMode.HighQuality;
			// Moves the origin to the centre of the target area before rotating, so the text turns
			// about that centre.
			destGraphic.TranslateTransform(drawX + maxWidth / 2, drawY + maxHeight / 2);
			destGraphic.RotateTransform(rotation);
			
			SizeF size = destGraphic.MeasureString(drawText, drawFont);
			// Drawn at minus half its size, which centres the text on the rotated origin.
			destGraphic.DrawString(drawText, drawFont, drawBrush, -(size.Width / 2), -(size.Height / 2), StringFormat.GenericTypographic);
			
			// Logs the requested size beside the font actually chosen, which shows how far the
			// fitting loop shrank it.
			OBMETRO.Tracing.Tracing.TraceSpecial("PrintFont", "Asked for size [{0}] got [{1}] to print text [{2}]", fontSize.ToString(), drawFont.ToString(), drawText);
			
			destGraphic.InterpolationMode = oldIm;
			destGraphic.Transform = oldMatrix;
			destGraphic.SmoothingMode = oldSm;
			destGraphic.EndContainer(gc);
		}
		
		[Description("Makes an image from a byte array")]
		public static Image GetImage(Byte[] BinaryData)
		{
			// Null or empty input gives null rather than an exception.
			if ((BinaryData == null) || (BinaryData.Length == 0))
				return null;
			else
			{
				MemoryStream MS = new MemoryStream(BinaryData);
				// Image.FromStream needs its stream for the image's lifetime, so the stream is
				// left open.
				return Image.FromStream(MS);
			}
		}

		[Description("Rotate an image about its centre")]
        public static Bitmap RotateImage(Image image, float angle)
        {
            // The centre is half the width and height in pixels, as floats, so odd sizes keep
            // their half pixel.
            return RotateImage(image, new PointF(image.Width / 2f, image.Height / 2f), angle);
        }

		[Description("Rotate an image about an arbitrary point")]
        public static Bitmap RotateImage(Image image, PointF offset, float angle)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            //create a new empty bitmap to hold rotated image
            Bitmap rotatedBmp = new Bitmap(image.Width, image.Height);
            // With matching resolution, DrawImage at a point draws the image at one-to-one pixel
            // size; the output keeps the input size, so rotated corners are clipped.
            rotatedBmp.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            //make a graphics object from the empty bitmap
            Graphics g = Graphics.FromImage(rotatedBmp);

            //Put the rotation point in the center of the image
            g.TranslateTransform(offset.X, offset.Y);

            //rotate the image
            g.RotateTransform(angle);

            //move the image back
            g.TranslateTransform(-offset.X, -offset.Y);

            //draw passed in image onto graphics object
            g.DrawImage(image, new PointF(0, 0));
            // Translate, rotate, translate back turns the image about the offset point; the caller
            // still owns the input.
            g.Dispose();

            return rotatedBmp;
        }
		
		[Description("Draw a QR Code for the link and detail to the position and size specified")]
		public static void DrawQRCodeToImage(Graphics destGraphic, int startX, int startY, int width, int height, string link, string[] data)
		{
			ZXing.Common.BitMatrix bm = null;
			// With no row data, the link is encoded by ZXing at a requested size of 25 modules per
			// side; otherwise the rows give the module pattern directly.
			if (data == null || data.Length == 0)
			{
				int QRDataSize = 25;
				QRCodeWriter qw = new QRCodeWriter();
				bm = qw.encode(link, ZXing.BarcodeFormat.QR_CODE, QRDataSize, QRDataSize);
			}
			else
			{
				// The matrix is square with side data.Length, and a '1' in row y, column x sets
				// that module.
				bm = new BitMatrix(data.Length, data.Length);
				
				for (int y = 0; y < data.Length; y++)
				{
					// A row shorter than the count leaves its remaining modules unset, which draws
					// them white.
					for (int x = 0; x < data[y].Length; x++)
						bm[x, y] = data[y][x] == '1';
				}
			}
			
			if (bm == null)
				return; //we got nothing
				
			// Module sizes use integer division: 110 pixels across 25 modules gives 4 pixels each
			// and 10 left over.
			int QRUnitSize = width / bm.Width;
			int QRUnitSizeYAxis = height / bm.Height;
			
			Brush black = new SolidBrush(Color.Black);
			Brush white = new SolidBrush(Color.White);
			// The leftover pixels are split around the code, so a 10-pixel remainder starts it 5
			// pixels in.
			int xSquare = width - (QRUnitSize * bm.Width);
			int ySquare = height - (QRUnitSizeYAxis * bm.Height);
			int StartXPosition = startX + (xSquare / 2);
			int StartYPosition = startY + (ySquare / 2);

			for (int y = 0; y < bm.Height; y++)
			{
				// Every module is painted black or white, which clears the background under the
				// code as well.
				for (int x = 0; x < bm.Width; x++)
					destGraphic.FillRectangle((bm[x, y]) ? black : white, new Rectangle(StartXPosition + (x * QRUnitSize), StartYPosition + (y * QRUnitSizeYAxis), QRUnitSize, QRUnitSizeYAxis));
			}
		}
		
		//
		// Helper methods not for external use outside the library
		//
		
		private static Rectangle MakeRect(PointF one, PointF two)
		{
			// Builds the smallest integer rectangle covering both points: 1.2,3.7 and 5.5,2.1 give
			// (1,2) to (6,4), so (1,2,5,2).
			int minX = RoundDown(one.X < two.X ? one.X : two.X);
			int minY = RoundDown(one.Y < two.Y ? one.Y : two.Y);
			int maxX = RoundUp(one.X > two.X ? one.X : two.X);
			int maxY = RoundUp(one.Y > two.Y ? one.Y : two.Y);
			
			return new Rectangle(minX, minY, maxX - minX, maxY - minY);
		}
		
		private static Pen PenFromColourSize(string hexColours, float thickness)
		{
			Color colour = Color.FromArgb(int.Parse(hexColours.Substring(0, 2), System.Globalization.NumberStyles.HexNumber), int.Parse(hexColours.Substring(2, 2), System.Globalization.NumberStyles.HexNumber), int.Parse(hexColours.Substring(4, 2), System.Globalization.NumberStyles.HexNumber));
			Pen pen = new Pen(colour);
			pen.Width = thickness;
			return pen;
		}
		
		private static Pen PenFromColourSize(Color colour, float thickness)
		{
			Pen pen = new Pen(colour);
			pen.Width = thickness;
			return pen;
		}
		
		private static int RoundDown(float num)
		{
			// Convert.ToInt32 rounds halves to even, so taking the minimum of the three
			// conversions gives 2 for 2.7 and -2 for -2.3.
			int truncated = Convert.ToInt32(num);
			int floor = Convert.ToInt32(Math.Truncate(num));
			int round = Convert.ToInt32(Math.Round(num));

			return Math.Min(truncated, Math.Min(floor, round));
		}

		private static int RoundUp(float num)
		{
			// Truncates toward zero and adds one only for a positive fraction, so 2.3 gives 3, 2.0
			// gives 2 and -2.3 gives -2.
			int truncated = Convert.ToInt32(Math.Truncate(num));
			double decimals = num - Math.Truncate(num);

			if (decimals > 0.000000000001)
				return truncated + 1;
			else
				return truncated;
		}
	}
}
