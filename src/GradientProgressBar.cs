/*
 * A toolstrip progress bar that paints itself. It turns on user painting and double buffering for
 * the inner ProgressBar through reflection, because SetStyle is protected. On each Paint it draws
 * the themed track and then a vertical gradient fill sized to Value / Maximum into an off-screen
 * bitmap.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

public sealed class GradientProgressBar : ToolStripProgressBar
{
	public GradientProgressBar()
		: base()
	{
		base.ProgressBar.ForeColor = Color.FromArgb(122, 80, 129);
		typeof(Control).GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(base.ProgressBar, new object[2]
		{
			ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer,
			true
		});
		base.ProgressBar.Paint += OnProgressBarPaint;
	}

	private Color LighterColor()
	{
		// Each channel is scaled by 1.5 and capped at 255; the default color becomes R 183, G 120,
		// B 193 (from 122, 80, 129).
		return Color.FromArgb((int)System.Math.Min(255.0, base.ProgressBar.ForeColor.R * 1.5), (int)System.Math.Min(255.0, base.ProgressBar.ForeColor.G * 1.5), (int)System.Math.Min(255.0, base.ProgressBar.ForeColor.B * 1.5));
	}

	private void OnProgressBarPaint(object sender, PaintEventArgs e)
	{
		using (Image image = new Bitmap(base.Width, base.Height))
		{
			using Graphics g = Graphics.FromImage(image);
			Rectangle rect = new Rectangle(0, 0, base.Width, base.Height);
			if (ProgressBarRenderer.IsSupported)
			{
				ProgressBarRenderer.DrawHorizontalBar(g, rect);
			}
			rect.Inflate(new Size(-2, -2));
			// The inner width is scaled by Value / Maximum, so an inner width of 96 at 30 of 100
			// gives 28. A zero width is raised to 1 because LinearGradientBrush rejects an empty
			// rectangle.
			rect.Width = (int)(rect.Width * ((double)Value / Maximum));
			if (rect.Width == 0)
			{
				rect.Width = 1;
			}
			using System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, LighterColor(), base.ForeColor, System.Drawing.Drawing2D.LinearGradientMode.Vertical);
			g.FillRectangle(brush, 2, 2, rect.Width, rect.Height);
			e.Graphics.DrawImage(image, 0, 0);
		}
	}
}
