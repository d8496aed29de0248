using System.Collections.Generic;
using System.Drawing;

namespace Nornenia.UI
{
	/// <summary>
	/// A set of images of one size that DListView rows show by ImageIndex.
	/// </summary>
	public class ImageSet
	{
		private List<Image> _images = new List<Image>();
		private Size _imageSize;

		public ImageSet(Size imageSize)
		{
			_imageSize = imageSize;
		}

		public List<Image> Images
		{
			get { return _images; }
		}

		public Size ImageSize
		{
			get { return _imageSize; }
		}

		public Image this[int index]
		{
			get { return _images[index]; }
		}
	}
}
