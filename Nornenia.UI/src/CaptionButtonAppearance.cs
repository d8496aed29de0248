/*
 * Holds the four optional images a caption button can show, one per state; any image left null
 * makes the button draw nothing in that state.
 */
using System.Drawing;

namespace Nornenia.UI
{
	internal class CaptionButtonAppearance
	{
		private Image _imageNormal;
		private Image _imageActive;
		private Image _imageHover;
		private Image _imageDisabled;

		public Image ImageNormal
		{
			get {return _imageNormal;}
			set {_imageNormal = value;}
		}

		public Image ImageActive
		{
			get {return _imageActive;}
			set {_imageActive = value;}
		}

		public Image ImageHover
		{
			get {return _imageHover;}
			set {_imageHover = value;}
		}

		public Image ImageDisabled
		{
			get {return _imageDisabled;}
			set {_imageDisabled = value;}
		}
	}
}
