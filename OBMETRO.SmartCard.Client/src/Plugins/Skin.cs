/*
 * Carries a client skin as serializable data. A Skin holds arrays of SkinImage and SkinText items,
 * each keyed by a string Tag, with images kept as raw bytes rather than Image objects. Both arrays
 * start null.
 */
using System;


namespace OBMETRO.SmartCard.Client.Plugins
{
	[Serializable]
	public class Skin
	{
		SkinImage[] _images;
		SkinText[] _texts;

		public Skin()
		{
		}

		public SkinImage[] ImageParts
		{
			get { return _images; }
			set { _images = value; }
		}

		public SkinText[] TextParts
		{
			get { return _texts; }
			set { _texts = value; }
		}


	}

	[Serializable]
	public class SkinImage
	{
		string _tag;
		byte[] _image;

		public SkinImage()
		{
		}


		public string Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}
		public byte[] Image
		{
			get { return _image; }
			set { _image = value; }
		}
	}

	[Serializable]
	public class SkinText
	{
		string _tag;
		string _text;

		public SkinText()
		{
		}

		public string Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}
		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}
	}
}
