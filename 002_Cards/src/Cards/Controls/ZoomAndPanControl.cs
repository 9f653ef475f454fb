using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cards.Controls
{
	/// <summary>
	/// Shows its child at its own size, scaled by ContentScale and moved so that the content point
	/// (ContentOffsetX, ContentOffsetY) is at the top left. Offsets and viewport are in content
	/// units; the view never leaves the content, and the scale never goes below MinContentScale.
	/// </summary>
	public class ZoomAndPanControl : Decorator
	{
		private readonly ScaleTransform _scale = new ScaleTransform();
		private readonly TranslateTransform _translate = new TranslateTransform();
		private readonly TransformGroup _transform = new TransformGroup();
		private double _contentScale = 1.0;
		private double _minContentScale;
		private double _contentOffsetX;
		private double _contentOffsetY;

		public ZoomAndPanControl()
		{
			ClipToBounds = true;
			_transform.Children.Add(_scale);
			_transform.Children.Add(_translate);
		}

		public double ContentScale
		{
			get { return _contentScale; }
			set
			{
				SetScale(value);
				Update();
			}
		}

		public double MinContentScale
		{
			get { return _minContentScale; }
			set
			{
				_minContentScale = value;
				ContentScale = _contentScale;
			}
		}

		public double ContentOffsetX
		{
			get { return _contentOffsetX; }
			set
			{
				_contentOffsetX = value;
				Update();
			}
		}

		public double ContentOffsetY
		{
			get { return _contentOffsetY; }
			set
			{
				_contentOffsetY = value;
				Update();
			}
		}

		public double ContentViewportWidth
		{
			get { return ActualWidth / ContentScale; }
		}

		public double ContentViewportHeight
		{
			get { return ActualHeight / ContentScale; }
		}

		/// <summary>
		/// Changes the scale keeping contentPoint where it is on screen.
		/// </summary>
		public void ZoomAboutPoint(double newContentScale, Point contentPoint)
		{
			var oldScale = ContentScale;
			SetScale(newContentScale);
			_contentOffsetX = contentPoint.X - (contentPoint.X - _contentOffsetX) * oldScale / ContentScale;
			_contentOffsetY = contentPoint.Y - (contentPoint.Y - _contentOffsetY) * oldScale / ContentScale;
			Update();
		}

		/// <summary>
		/// Shows as much of the content as fits, centred.
		/// </summary>
		public void ScaleToFit()
		{
			var content = ContentSize();
			SetScale(Math.Min(ActualWidth / content.Width, ActualHeight / content.Height));
			_contentOffsetX = (content.Width - ContentViewportWidth) / 2;
			_contentOffsetY = (content.Height - ContentViewportHeight) / 2;
			Update();
		}

		/// <summary>
		/// Shows the content rectangle, scaled to fit the view.
		/// </summary>
		public void ZoomTo(Rect contentRect)
		{
			SetScale(Math.Min(ActualWidth / contentRect.Width, ActualHeight / contentRect.Height));
			_contentOffsetX = contentRect.X;
			_contentOffsetY = contentRect.Y;
			Update();
		}

		protected override Size MeasureOverride(Size constraint)
		{
			// The child takes its own size; this control takes what it is given.
			Child?.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
		}

		protected override Size ArrangeOverride(Size arrangeSize)
		{
			Child?.Arrange(new Rect(Child.DesiredSize));
			Update();
			return arrangeSize;
		}

		private void SetScale(double scale)
		{
			_contentScale = Math.Max(scale, MinContentScale);
		}

		private Size ContentSize()
		{
			return Child == null ? new Size() : Child.DesiredSize;
		}

		private void Update()
		{
			if (Child == null) return;

			var content = ContentSize();
			_contentOffsetX = Math.Max(0, Math.Min(_contentOffsetX, content.Width - ContentViewportWidth));
			_contentOffsetY = Math.Max(0, Math.Min(_contentOffsetY, content.Height - ContentViewportHeight));

			_scale.ScaleX = _scale.ScaleY = ContentScale;
			_translate.X = -_contentOffsetX * ContentScale;
			_translate.Y = -_contentOffsetY * ContentScale;
			if (Child.RenderTransform != _transform)
				Child.RenderTransform = _transform;
		}
	}
}
