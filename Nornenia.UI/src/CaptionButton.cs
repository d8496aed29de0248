/*
 * Describes one caption button and paints it. The system command is fixed at construction, while
 * bounds, state, visibility and text are set by callers. The static Draw paints the image that the
 * button's appearance holds for its current state.
 */
using System.Drawing;

namespace Nornenia.UI
{
	internal class CaptionButton
	{
		Rectangle _bounds;
		CaptionButtonAppearance _appearance;
		private CaptionButtonState _state;
		private User32.SysCommand _command;
		private string _text;
		private bool _visible = true;

		public CaptionButton (User32.SysCommand command)
		{
			_command = command;
		}

		/// <summary>
		/// The appearance is created on first read, so callers can set single images without
		/// assigning one first. A null assigned here is replaced again on the next read.
		/// </summary>
		public CaptionButtonAppearance Appearance
		{
			get 
			{
				if (_appearance == null)
				{
					_appearance = new CaptionButtonAppearance();
				}
				return _appearance;
			}
			set {_appearance = value;}
		}

		public User32.SysCommand SysCommand
		{
			get {return _command;}
		}

		public CaptionButtonState State
		{
			get {return _state;}
			set {_state =value;}
		}

		public Rectangle Bounds
		{
			get {return _bounds;}
			set {_bounds = value;}
		}

		public bool Visible
		{
			get {return _visible;}
			set {_visible = value;}
		}

		public string Text
		{
			get {return _text;}
			set {_text = value;}
		}

		public void Offset (int dx, int dy)
		{
			// This offsets the field itself, because Rectangle is a struct and calling Offset on
			// the Bounds property would move only a returned copy.
			_bounds.Offset (dx, dy);
		}

		public static void Draw (Graphics g, CaptionButton button)
		{
			if (!button.Visible) return;

			// An invisible button, a state with no case here, or a state whose image is null
			// paints nothing and leaves what was underneath.
			switch (button.State)
			{
				case CaptionButtonState.Normal:
					if (button.Appearance.ImageNormal!=null)
					{
						g.DrawImage (button.Appearance.ImageNormal, button.Bounds);
					}
					break;

				case CaptionButtonState.Active:
					if (button.Appearance.ImageActive!=null)
					{
						g.DrawImage (button.Appearance.ImageActive, button.Bounds);
					}
					break;

				case CaptionButtonState.Hover:
					if (button.Appearance.ImageHover!=null)
					{
						g.DrawImage (button.Appearance.ImageHover, button.Bounds);
					}
					break;

				case CaptionButtonState.Disabled:
					if (button.Appearance.ImageDisabled!=null)
					{
						g.DrawImage (button.Appearance.ImageDisabled, button.Bounds);
					}
					break;						
			}
		}
	}
}
