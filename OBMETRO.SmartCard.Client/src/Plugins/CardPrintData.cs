/*
 * Describes a printed card layout as serializable data. CardPrintData holds the card-wide flags
 * (top coat, laminate, 180-degree rotation), the card width and height, and one array per shape
 * type. Each PrintLayout class holds the position, size, colour and other settings for one drawn
 * item. These classes only store values: nothing here draws, validates or converts units. Colours,
 * points and sizes are System.Drawing value types, so each property read returns a copy.
 */
using System;
using System.Drawing;

namespace OBMETRO.SmartCard.Client.Plugins
{
	[Serializable]
	public class CardPrintData
	{

		bool _topCoat;
		bool _laminate;
		bool _rotate180;
		int _width;
		int _height;
		/// <summary>
		/// Each shape array starts null and changes only through its property; any of them may stay
		/// null.
		/// </summary>
		PrintLayoutLine[] _lines;
		PrintLayoutImage[] _images;
		PrintLayoutText[] _texts;
		PrintLayoutRectangle[] _rects;
		PrintLayoutQRCode[] _qrcodes;
		PrintLayoutCircle[] _circles;
		PrintLayoutTriangle[] _triangles;

		public bool ApplyTopCoat
		{
			get { return _topCoat; }
			set { _topCoat = value; }
		}

		public bool ApplyLaminate
		{
			get { return _laminate; }
			set { _laminate = value; }
		}

		public bool Rotate180
		{
			get { return _rotate180; }
			set { _rotate180 = value; }
		}

		public int Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public int Height
		{
			get { return _height; }
			set { _height = value; }
		}
		public PrintLayoutLine[] LineParts
		{
			get { return _lines; }
			set { _lines = value; }
		}
		public PrintLayoutImage[] ImageParts
		{
			get { return _images; }
			set { _images = value; }
		}
		public PrintLayoutText[] TextParts
		{
			get { return _texts; }
			set { _texts = value; }
		}
		public PrintLayoutRectangle[] RectangleParts
		{
			get { return _rects; }
			set { _rects = value; }
		}
		public PrintLayoutQRCode[] QRCodeParts
		{
			get { return _qrcodes; }
			set { _qrcodes = value; }
		}
		public PrintLayoutCircle[] CircleParts
		{
			get { return _circles; }
			set { _circles = value; }
		}
		public PrintLayoutTriangle[] TriangleParts
		{
			get { return _triangles; }
			set { _triangles = value; }
		}
		/// <summary>
		/// Adds up the lengths of all seven shape arrays and skips any that are null; for example,
		/// 2 texts, 1 image and null elsewhere gives 3. The count is recomputed on every read, so
		/// replacing an array changes it at once.
		/// </summary>
		public int ItemCount
		{
			get
			{
				int count = 0;
				if (_circles != null)
					count += _circles.Length;
				if (_images != null)
					count += _images.Length;
				if (_lines != null)
					count += _lines.Length;
				if (_qrcodes != null)
					count += _qrcodes.Length;
				if (_rects != null)
					count += _rects.Length;
				if (_texts != null)
					count += _texts.Length;
				if (_triangles != null)
					count += _triangles.Length;
				return count;
			}
		}
	}
	[Serializable]
	public class PrintLayoutLine
	{
		/// <summary>
		/// A line runs from Start to End, drawn Thickness wide in Colour. Until they are set, the
		/// colour is Color.Empty and both points are (0,0).
		/// </summary>
		Color _color;
		Point _start;
		Point _end;
		int _thickness;

		public PrintLayoutLine()
		{
		}

		public Color Colour
		{
			get { return _color; }
			set { _color = value; }
		}
		public Point Start
		{
			get { return _start; }
			set { _start = value; }
		}
		public Point End
		{
			get { return _end; }
			set { _end = value; }
		}
		public int Thickness
		{
			get { return _thickness; }
			set { _thickness = value; }
		}
	}

	[Serializable]
	public class PrintLayoutImage
	{
		/// <summary>
		/// The raw image bytes and a filename are stored side by side. Nothing here keeps them
		/// consistent or picks one over the other.
		/// </summary>
		byte[] _imageData;
		string _filename;
		bool _keepAspect;
		Point _position;
		Size _size;

		public PrintLayoutImage()
		{
		}

		public byte[] ImageData
		{
			get { return _imageData; }
			set { _imageData = value; }
		}
		public string ImageFilename
		{
			get { return _filename; }
			set { _filename = value; }
		}
		public bool MaintainAspectRatio
		{
			get { return _keepAspect; }
			set { _keepAspect = value; }
		}
		public Point Position
		{
			get { return _position; }
			set { _position = value; }
		}
		public Size Size
		{
			get { return _size; }
			set { _size = value; }
		}
	}
	[Serializable]
	public class PrintLayoutQRCode
	{
		Point _position;
		Size _size;
		string _qrLink;
		/// <summary>
		/// Data and QRLink are independent; both start null, and nothing here combines them.
		/// </summary>
		string[] _data;

		public PrintLayoutQRCode()
		{
		}


		public Point Position
		{
			get { return _position; }
			set { _position = value; }
		}
		public Size Size
		{
			get { return _size; }
			set { _size = value; }
		}
		public string[] Data
		{
			get { return _data; }
			set { _data = value; }
		}
		public string QRLink
		{
			get { return _qrLink; }
			set { _qrLink = value; }
		}
	}
	[Serializable]
	public class PrintLayoutText
	{

		Color _color;
		Point _position;
		Size _size;
		int _fontSize;
		string _fontName;
		string _text;
		int _rotation;
		/// <summary>
		/// Both alignments start as Middle. Every other field starts at its type's default: null
		/// strings, zero numbers, Color.Empty and an empty Point and Size.
		/// </summary>
		HorizontalAlignment _hAlign = HorizontalAlignment.Middle;
		VerticalAlignment _vAlign = VerticalAlignment.Middle;

		public PrintLayoutText()
		{
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}
		public Color Colour
		{
			get { return _color; }
			set { _color = value; }
		}
		public Point Position
		{
			get { return _position; }
			set { _position = value; }
		}
		public Size Size
		{
			get { return _size; }
			set { _size = value; }
		}
		public int FontSize
		{
			get { return _fontSize; }
			set { _fontSize = value; }
		}
		public string FontName
		{
			get { return _fontName; }
			set { _fontName = value; }
		}
		public int Rotation
		{
			get { return _rotation; }
			set { _rotation = value; }
		}
		public HorizontalAlignment HorizontalAlignment
		{
			get { return _hAlign; }
			set { _hAlign = value; }
		}
		public VerticalAlignment VerticalAlignment
		{
			get { return _vAlign; }
			set { _vAlign = value; }
		}
	}
	[Serializable]
	public class PrintLayoutRectangle
	{
		Color _color;
		Point _position;
		Size _size;
		int _thickness;
		/// <summary>
		/// Fill is kept apart from the outline Colour and starts as Color.Empty.
		/// </summary>
		Color _fill;

		public PrintLayoutRectangle()
		{
		}


		public Color Colour
		{
			get { return _color; }
			set { _color = value; }
		}
		public Point Position
		{
			get { return _position; }
			set { _position = value; }
		}
		public Size Size
		{
			get { return _size; }
			set { _size = value; }
		}
		public int Thickness
		{
			get { return _thickness; }
			set { _thickness = value; }
		}
		public Color Fill
		{
			get { return _fill; }
			set { _fill = value; }
		}
	}

	[Serializable]
	public class PrintLayoutCircle
	{
		Color _color;
		Point _centre;
		/// <summary>
		/// The separate horizontal and vertical radii allow an ellipse around Centre, not just a
		/// circle.
		/// </summary>
		int _xRadius;
		int _yRadius;
		int _thickness;
		Color _fill;

		public PrintLayoutCircle()
		{
		}


		public Color Colour
		{
			get { return _color; }
			set { _color = value; }
		}
		public Point Centre
		{
			get { return _centre; }
			set { _centre = value; }
		}
		public int XRadius
		{
			get { return _xRadius; }
			set { _xRadius = value; }
		}
		public int YRadius
		{
			get { return _yRadius; }
			set { _yRadius = value; }
		}
		public int Thickness
		{
			get { return _thickness; }
			set { _thickness = value; }
		}
		public Color Fill
		{
			get { return _fill; }
			set { _fill = value; }
		}
	}

	[Serializable]
	public class PrintLayoutTriangle
	{
		Color _color;
		/// <summary>
		/// The triangle is given by its three corner points alone, with no separate position or
		/// size.
		/// </summary>
		Point _point1;
		Point _point2;
		Point _point3;
		int _thickness;
		Color _fill;

		public PrintLayoutTriangle()
		{
		}


		public Color Colour
		{
			get { return _color; }
			set { _color = value; }
		}
		public Point Point1
		{
			get { return _point1; }
			set { _point1 = value; }
		}
		public Point Point2
		{
			get { return _point2; }
			set { _point2 = value; }
		}
		public Point Point3
		{
			get { return _point3; }
			set { _point3 = value; }
		}
		public int Thickness
		{
			get { return _thickness; }
			set { _thickness = value; }
		}
		public Color Fill
		{
			get { return _fill; }
			set { _fill = value; }
		}
	}
}
