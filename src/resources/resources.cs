/*
 * Loads cursors, icons, bitmaps and image strips from resources embedded in the running assembly,
 * prefixing each name with the namespace of Resource, so "Resources.snap.bmp" is looked up as
 * "LiquidVideo.Resources.snap.bmp". The public overloads choose whether one colour becomes
 * transparent and pass the call to private workers that do the loading.
 */
using System.Reflection;
using System.Resources;
using System.IO;
using System.Drawing;
using System.Windows.Forms;  

namespace LiquidVideo
{
	internal sealed class Resource
	{
		// Do not allow this class to be instantiated
		private Resource(){}

		/// <summary>
		/// GetManifestResourceStream returns null when no resource has the given name.
		/// </summary>
		public static Stream GetStream(string name)
		{
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Resource).Namespace + "." + name);
		}

		public static Cursor LoadCursor(string cursorName) 
		{
			return new Cursor(GetStream(cursorName)); 
		}

		public static Icon LoadIcon(string iconName) 
		{ 
			return new Icon(GetStream(iconName)); 
		}

		/// <summary>
		/// Loads the icon at its stored size, then builds a new icon of the requested size from it.
		/// </summary>
		public static Icon LoadIcon(string iconName, Size iconSize)
		{ 
			return new Icon(LoadIcon(iconName), iconSize); 
		}

		public static Bitmap LoadBitmap(string imageName) 
		{ 
			return LoadBitmap(imageName, false, Point.Empty); 
		}

		public static Bitmap LoadBitmap(string imageName, Point transparentPixel) 
		{ 
			return LoadBitmap(imageName, true, transparentPixel); 
		}

		/// <summary>
		/// The colour of the given pixel becomes transparent wherever it appears; Point(0,0) uses
		/// the top-left corner's colour.
		/// </summary>
		private static Bitmap LoadBitmap(string imageName, bool makeTransparent, Point transparentPixel) 
		{
			Bitmap image = new Bitmap(GetStream(imageName)); 

			if(makeTransparent)
			{ 
				Color transparentColor = image.GetPixel(transparentPixel.X, transparentPixel.Y); 
				image.MakeTransparent(transparentColor);
			}
			return image;
		}

		public static ImageList LoadBitmapStrip(string imageName, Size imageSize) 
		{ 
			return LoadBitmapStrip(imageName, imageSize, false, Point.Empty); 
		}

		public static ImageList LoadBitmapStrip(string imageName, Size imageSize, Point transparentPixel) 
		{ 
			return LoadBitmapStrip(imageName, imageSize, true, transparentPixel); 
		}
 
		/// <summary>
		/// AddStrip cuts the bitmap into images of ImageSize width; a 64x16 strip with a 16x16 size
		/// gives four images.
		/// </summary>
		private static ImageList LoadBitmapStrip(string imageName, Size imageSize, bool makeTransparent, Point transparentPixel) 
		{ 
			Bitmap imageStrip = LoadBitmap(imageName, makeTransparent, transparentPixel); 
			ImageList result = new ImageList(); 
			result.ImageSize = imageSize; 
			result.Images.AddStrip(imageStrip); 
			return result; 
		}
	}
}
