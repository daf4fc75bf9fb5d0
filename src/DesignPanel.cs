/*
 * Draws a zoomed preview of a page layout: a checkerboard paper bitmap, a white print area placed
 * by left and top margins in millimetres, margin and size labels, red guide lines, and then either
 * blue cell lines (page 0) or text drawn by the form's text panel. Cell size, cell counts and
 * orientation are read from the owning form on each access. Hovering picks a resize cursor by
 * region, mouse-down records the drag start, mouse-move shifts Lmm/Tmm, and mouse-up schedules two
 * delayed refreshes. create must run before painting, because paintPage returns early while
 * whitepanel is null.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Threading;

public class DesignPanel : Panel
{
	/// <summary>
	/// Pixels per millimetre for every mm value on screen, so the 31 mm default left margin becomes
	/// 62 px.
	/// </summary>
	public const float Zoom = 2f;

	private static Pen myBlackPen = new Pen(Color.Black, 1);
	private static Brush myWhiteBrush = new SolidBrush(Color.White);
	private static Brush myBlackBrush = new SolidBrush(Color.Black);
	private static Brush myLightGrayBrush = new SolidBrush(Color.LightGray);
	private static Font myFont12 = new Font("MS UI Gothic", 12);
	private static Font myFont10 = new Font("MS UI Gothic", 10);
	/// <summary>
	/// Scroll offsets in already-zoomed pixels, subtracted from all drawing in OnPaint.
	/// </summary>
	public int shiftxzoomed;
	public int shiftyzoomed;

	private WhitePanel _whitepanel;

	public MyForm par;

	/// <summary>
	/// 全面の最初の作成bitmap
	/// </summary>
	Bitmap bmbase;
	
	/// <summary>
	/// Default margins in mm; dragging changes them and nothing here clamps them.
	/// </summary>
	float _Lmm = 31f;
	float _Tmm = 25f;
	/// <summary>
	/// Each access parses the combo text again, so a non-numeric entry throws FormatException
	/// wherever a size is computed.
	/// </summary>
	public float SAmm => float.Parse(par.controlPanel2.comboSA.Text);
	public float STmm => float.Parse(par.controlPanel2.comboST.Text);

	public float SApixel => SAmm * Zoom;

	public System.Drawing.Point selectionbegin;
	public System.Drawing.Point selectionend;
	public System.Drawing.Point selectionabsolutebegin;
	public System.Drawing.Point selectionabsoluteend;

	/// <summary>
	/// Cell width in pixels; vertical mode swaps the axes, so with SA 10 and ST 8 a horizontal cell
	/// is 20 px wide and a vertical one 16 px.
	/// </summary>
	public float SWpixel
	{
		get
		{
			if (!par.menu_Mode_Vertical.Checked)
			{
				return SAmm * Zoom;
			}
			return STmm * Zoom;
		}
	}

	public float SHpixel
	{
		get
		{
			if (!par.menu_Mode_Vertical.Checked)
			{
				return STmm * Zoom;
			}
			return SAmm * Zoom;
		}
	}
	/// <summary>
	/// Horizontal: NA cells of SA each. Vertical: NT cells of ST, plus one more in bag mode, e.g.
	/// NT 20, ST 8, bag gives 21 × 8 = 168 mm.
	/// </summary>
	public float whiteWmm
	{
		get
		{
			if (!par.menu_Mode_Vertical.Checked)
			{
				return par.getNA() * SAmm;
			}
			if (par.menu_Mode_Bag.Checked)
			{
				return (par.getNT() + 1) * STmm;
			}
			return par.getNT() * STmm;
		}
	}

	/// <summary>
	/// Height has no bag adjustment in either orientation.
	/// </summary>
	public float whiteHmm
	{
		get
		{
			if (!par.menu_Mode_Vertical.Checked)
			{
				return par.getNT() * STmm;
			}
			return par.getNA() * SAmm;
		}
	}
	public float whiteWpixel => whiteWmm * Zoom;

	public float whiteHpixel => whiteHmm * Zoom;

	public float Lmm
	{
		get
		{
			return _Lmm;
		}
		set
		{
			_Lmm = value;
		}
	}

	public float Tmm
	{
		get
		{
			return _Tmm;
		}
		set
		{
			_Tmm = value;
		}
	}

	public float Lpixel => Lmm * Zoom;
	public float Tpixel => Tmm * Zoom;

	public WhitePanel whitepanel
	{
		get
		{
			return _whitepanel;
		}
		set
		{
			_whitepanel = value;
		}
	}

	public bool waitingselection = false;

	public Brush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Orange);
	public Brush myOrangeBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Orange);
	public Brush skeletonbrush = new System.Drawing.SolidBrush(Color.FromArgb(1, 255, 255, 255));
	public Brush whitebrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
	public Brush bluebrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 10, 150, 255));
	public Pen bluepen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(255, 10, 150, 255));
	bool moving = false;
	/// <summary>
	/// Right and bottom pixel edges of the white area, cached by paintPage and read by OnMouseMove
	/// for hit-testing; they stay zero until the first paint.
	/// </summary>
	int whiteEpixel;
	int whiteSpixel;
	/// <summary>
	/// Half a cell in pixels, used as padding for the white fill and as the hover band that still
	/// counts as inside.
	/// </summary>
	int bw;

	bool inwhite = false;

	int Xprev;
	int Yprev;

	/// <summary>
	/// Margins at mouse-down.
	/// </summary>
	float Lmmfirst;
	float Tmmfirst;

	System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

	/// <summary>
	/// Remaining timer-driven refreshes; the tick handler counts it down and stops the timer at
	/// zero.
	/// </summary>
	int refreshesleft = 0;

	public DesignPanel(MyForm partf)
	{
		par = partf;
		// With refreshesleft 2 and a 200 ms interval, the panel repaints at about 200 and 400 ms,
		// then the timer stops.
		timer.Tick += (object o, EventArgs e) =>
		{
			if(refreshesleft>0)
			{
				this.Refresh();
				refreshesleft--;
				if (refreshesleft == 0) timer.Stop();
			}
		};
		timer.Interval = 200;
	}

	public void create()
	{
		// WhitePanel's constructor reads whiteWmm/whiteHmm, so the form's combos and menus must
		// already hold valid values.
		whitepanel = new DesignPanel.WhitePanel(this);

		// 表の生成
		this.BackColor = Color.White;
		this.DoubleBuffered = true;
	}

	protected override void OnSizeChanged(EventArgs e)
	{
		onsizechanged();
	}

	public void onsizechanged()
	{
		float f = Zoom;

		if (this.bmbase != null) this.bmbase.Dispose();
		// Bitmap is paper size times Zoom plus one pixel, e.g. 210 mm → 421 px, so the right and
		// bottom border lines at 420 px still fit.
		this.bmbase = new Bitmap((int)(par.paperwidthmm * f) + 1, (int)(par.paperheightmm * f) + 1);

		// Assigning Width/Height re-enters this method through OnSizeChanged when the size
		// differs; the nested call computes the same size, so the recursion stops there.
		this.Width = this.bmbase.Width;
		this.Height = this.bmbase.Height;

		Graphics gr = GraphicExtension.getGraphics(this.bmbase);

		// 10 mm squares (20 px), filled light gray where i + j is even, so cell (0,0) is gray and
		// (1,0) stays white.
		float dd = 10 * f;
		for (int i = 0; i < 1000; i++)
		{
			float fst = i * dd;
			for (int j = 0; j < 1000; j++)
			{
				float ht = j * dd;
				float ss = i + j;
				if ((ss % 2) == 0) gr.FillRectangle(myLightGrayBrush, fst, ht, dd, dd);
				if (j > this.Height) break;
			}

			if (i > this.Width) break;
		}
		gr.Dispose();
		this.Invalidate();
	}

	protected override void OnPaint(PaintEventArgs args)
	{
		Graphics g = args.Graphics;
		g.TranslateTransform(-shiftxzoomed, -shiftyzoomed);
		paintPage(g);
	}

	protected void paintPage(Graphics g)
	{
		if (whitepanel == null) return;
		float f = Zoom;

		// Drawing order matters: later layers (labels, lines, cell lines, text) paint over the
		// cached checkerboard and the white fill.
		g.DrawImage(bmbase, 0, 0);

		float width = par.paperwidthmm;
		float height = par.paperheightmm;

		float l = Lmm;
		// Right and bottom margins are what remains, e.g. paper 210, Lmm 31, white 148 → r = 31.
		float r = width - Lmm - whiteWmm;
		float t = Tmm;
		float b = height - t - whiteHmm;

		int p1 = (int)(l * f);
		int p2 = (int)(t * f);

		int w1 = (int)(whiteWmm * f);
		int h1 = (int)(whiteHmm * f);


		int pcenter = p1 + w1 / 2;
		int qcenter = p2 + h1 / 2;

		int pwidth = (int)(width * f);
		int pheight = (int)(height * f);

		whiteEpixel = (int)(Lpixel + whiteWpixel);
		whiteSpixel = (int)(Tpixel + whiteHpixel);

		int sa = (int)SApixel;
		// bw is half a cell, e.g. SA 10 mm → sa 20 px, bw 10 px; the white fill below extends bw
		// on both sides along the cell axis.
		bw = (int)(SApixel * 0.5);


		if (!par.menu_Mode_Vertical.Checked)
		{
			g.FillRectangle(whitebrush, Lpixel - bw, Tpixel, whiteWpixel + sa, whiteHpixel);
		}
		else
		{
			g.FillRectangle(whitebrush, Lpixel, Tpixel - bw, whiteWpixel, whiteHpixel + sa);
		}

		// 左右と底の長さを表示
		string s1 = l.ToString("f1");
		string s2 = r.ToString("f1");
		string s3 = t.ToString("f1");
		string s4 = b.ToString("f1");

		// Labels sit near the middle of each margin, e.g. p1 / 2 is the centre of the left margin
		// in pixels.
		drawlineRenderer2(g, s1, "mm", myFont12, p1 / 2 - 10, qcenter + 4);
		drawlineRenderer(g, s3 + "mm", myFont12, pcenter + 6, p2 / 2 - 7);

		drawlineRenderer2(g, s2, "mm", myFont12, (pwidth + w1 + p1) / 2 - 10, qcenter + 4);
		drawlineRenderer(g, s4 + "mm", myFont12, pcenter + 6, (pheight + h1 + p2) / 2 - 9);

		string s5 = whiteWmm.ToString("f1");
		string s6 = whiteHmm.ToString("f1");

		drawlineRenderer(g, s5 + " mm", myFont12, pcenter - 70, (int)Tpixel - (int)(4f * f) - 18);

		if (!par.menu_Mode_Vertical.Checked)
		{
			drawlineRenderer2(g, s6, " mm", myFont12, (int)Lpixel - (int)(4f * f) - 40, qcenter - 80);
		}
		else
		{
			drawlineRenderer2(g, s6, " mm", myFont12, whiteEpixel + (int)(4f * f) + 8, qcenter - 80);
		}

		// Crosshair lines run from the paper edges to the white area through its centre.
		g.DrawLine(myBlackPen, 0, qcenter, (int)Lpixel, qcenter);
		g.DrawLine(myBlackPen, whiteEpixel, qcenter, pwidth, qcenter);

		g.DrawLine(myBlackPen, pcenter, 0, pcenter, (int)Tpixel);
		g.DrawLine(myBlackPen, pcenter, whiteSpixel, pcenter, pheight);

		doPageEssential(g);

		if (!par.menu_Mode_Vertical.Checked)
		{
			// Dimension lines sit 4 mm (8 px) outside the white area: above it, and on the left in
			// horizontal mode or the right in vertical mode.
			g.DrawLine(myBlackPen, (int)Lpixel, (int)Tpixel - 4f * f, whiteEpixel, (int)Tpixel - 4f * f);
			g.DrawLine(myBlackPen, (int)Lpixel - 4f * f, (int)Tpixel, (int)Lpixel - 4f * f, whiteSpixel);
		}
		else
		{
			g.DrawLine(myBlackPen, (int)Lpixel, (int)Tpixel - 4f * f, whiteEpixel, (int)Tpixel - 4f * f);
			g.DrawLine(myBlackPen, whiteEpixel + 4f * f, (int)Tpixel, whiteEpixel + 4f * f, whiteSpixel);
		}

		Pen redpen = Pens.Red;

		// Extends each white-area edge across the whole page, then outlines the paper.
		g.DrawLine(redpen, (int)Lpixel, 0, (int)Lpixel, pheight);
		g.DrawLine(redpen, whiteEpixel, 0, whiteEpixel, pheight);
		g.DrawLine(redpen, 0, (int)Tpixel, pwidth, (int)Tpixel);
		g.DrawLine(redpen, 0, whiteSpixel, pwidth, whiteSpixel);

		g.DrawLine(redpen, 0, 0, 0, pheight);
		g.DrawLine(redpen, pwidth, 0, pwidth, pheight);
		g.DrawLine(redpen, 0, 0, pwidth, 0);
		g.DrawLine(redpen, 0, pheight, pwidth, pheight);

		g.DrawString(par.papersize.PaperName + ",  " + par.textpanel.fontname, myFont10, myBlackBrush, 8, 6);

		// From here on, coordinates are relative to the white area's top-left corner.
		g.TranslateTransform(Lpixel, Tpixel);

		// Throws if no page is selected or the item is not an integer.
		int page = int.Parse(par.controlPanel2.comboP.SelectedItem.ToString());
		int nt = par.getNT();
		int na = par.getNA();

		if (page == 0)
		{
			if (!par.menu_Mode_Vertical.Checked)
			{
				// Only inner separators: n cells get n − 1 lines, e.g. na 5 with SW 20 draws x =
				// 20, 40, 60, 80; the outer edges are the red lines.
				for (int j = 1; j < na; j++)
				{
					float ffx = j * SWpixel;
					g.DrawLine(bluepen, ffx, 0, ffx, whiteHpixel);
				}

				for (int j = 1; j < nt; j++)
				{
					float ffy = j * SHpixel;
					g.DrawLine(bluepen, 0, ffy, whiteWpixel, ffy);
				}
			}
			else
			{
				for (int j = 1; j < nt; j++)
				{
					float ffx = j * SWpixel;
					g.DrawLine(bluepen, ffx, 0, ffx, whiteHpixel);
				}

				for (int j = 1; j < na; j++)
				{
					float ffy = j * SHpixel;
					g.DrawLine(bluepen, 0, ffy, whiteWpixel, ffy);
				}
			}
		}

		if (page >= 1)
		{
			par.textpanel.setfontdesign();

			if (!par.menu_Mode_Vertical.Checked)
			{
				par.textpanel.DesignHoriz(g, page, 2);
			}
			else
			{
				par.textpanel.DesignVerti(g, page, 2, "design");
			}
		}
	}

	/// <summary>
	/// The white box is measured with GDI (TextRenderer) and made 5 px narrower, while the text is
	/// drawn with GDI+ typographic formatting.
	/// </summary>
	private void drawlineRenderer(Graphics g, string str, Font font, int x, int y)
	{
		StringFormat drawformat = StringFormat.GenericTypographic;
		SizeF rsize = TextRenderer.MeasureText(str, font);
		g.FillRectangle(myWhiteBrush, x, y, rsize.Width - 5, rsize.Height);
		PointF ptpt = new Point(x, y);
		g.DrawString(str, font, myBlackBrush, ptpt, drawformat);
	}

	/// <summary>
	/// Box sized to str1 alone and two lines high, so str1 + str2 drawn into it usually wraps the
	/// unit below the number.
	/// </summary>
	private void drawlineRenderer2(Graphics g, string str1, string str2, Font font, int x, int y)
	{
		StringFormat drawformat = StringFormat.GenericTypographic;
		SizeF rsize = TextRenderer.MeasureText(str1, font);
		Rectangle re = new Rectangle(x, y, (int)rsize.Width - 5, (int)rsize.Height * 2);
		g.FillRectangle(myWhiteBrush, re);
		g.DrawString(str1 + str2, font, myBlackBrush, re, drawformat);
	}

	/// <summary>
	/// Moves the origin to the white area for the hook, then restores it, so the dimension and red
	/// lines drawn afterwards in paintPage stay in page coordinates.
	/// </summary>
	public void doPageEssential(Graphics g)
	{
		int xx = (int)Lpixel;
		int yy = (int)Tpixel;

		g.TranslateTransform(xx, yy);

		whitepanel.doOnWhite(g);

		g.TranslateTransform(-xx, -yy);
	}

	/// <summary>
	/// The cursor chosen by the last hover decides which margins the drag changes; screen
	/// coordinates are recorded to match those read in OnMouseMove.
	/// </summary>
	protected override void OnMouseDown(MouseEventArgs e)
	{
		moving = true;
		if (this.Cursor == Cursors.SizeWE)
		{
			Lmmfirst = this.Lmm;
			Xprev = Cursor.Position.X;
		}
		else if (this.Cursor == Cursors.SizeNS)
		{
			Tmmfirst = this.Tmm;
			Yprev = Cursor.Position.Y;
		}
		else if (this.Cursor == Cursors.SizeAll)
		{
			Lmmfirst = this.Lmm;
			Tmmfirst = this.Tmm;
			Xprev = Cursor.Position.X;
			Yprev = Cursor.Position.Y;
		}
		else
		{
			moving = false;
			inwhite = false;
			MessageBox.Show("編集は「モード：デザイン／編集」チェック解除状態で可能です！！！");
		}
	}

	protected override void OnMouseMove(MouseEventArgs e)
	{
		// Every move is forwarded to the white panel before the drag logic runs.
		whitepanel.OnMouseMove(e);
		if (inwhite)
		{
			whitepanel.OnMouseMove(e);
			return;
		}
		else if (moving)
		{
			int x = Cursor.Position.X;
			int y = Cursor.Position.Y;
			bool reload = false;

			// SizeAll and SizeWE drags change X; SizeAll and SizeNS drags change Y.
			if (this.Cursor != Cursors.SizeNS)
			{
				if (x != Xprev)
				{
					int dx = x - Xprev;
					Xprev = x;
					// 30 screen pixels per mm, so a 15 px move shifts the margin by 0.5 mm.
					Lmm = Lmm + dx / 30f;
					reload = true;
				}
			}

			if (this.Cursor != Cursors.SizeWE)
			{
				if (y != Yprev)
				{
					int dy = y - Yprev;
					Yprev = y;
					Tmm = Tmm + dy / 30f;
					reload = true;
				}
			}

			if (reload)
			{
				// Refresh paints synchronously, so the area follows the mouse during the drag.
				this.Refresh();
			}
			return;
		}
		else if (!par.menu_Mode_Vertical.Checked)
		{
			// Above or below the area gives SizeNS, or SizeAll when also outside horizontally;
			// within the vertical span but beyond the bw band left or right gives SizeWE. Vertical
			// mode mirrors this with the band on Y.
			if (e.Y < (int)Tpixel || e.Y > whiteSpixel)
			{
				if (e.X < (int)Lpixel || e.X > whiteEpixel)
				{
					this.Cursor = Cursors.SizeAll;
				}
				else
				{
					this.Cursor = Cursors.SizeNS;
				}
			}
			else
			{
				if (e.X < (int)Lpixel - bw || e.X > whiteEpixel + bw)
				{
					this.Cursor = Cursors.SizeWE;
				}
				else
				{
					this.Cursor = Cursors.Default;
				}
			}
		}
		else
		{
			if (e.X < (int)Lpixel || e.X > whiteEpixel)
			{
				if (e.Y < (int)Tpixel || e.Y > whiteSpixel)
				{
					this.Cursor = Cursors.SizeAll;
				}
				else
				{
					this.Cursor = Cursors.SizeWE;
				}
			}
			else
			{
				if (e.Y < (int)Tpixel - bw || e.Y > whiteSpixel + bw)
				{
					this.Cursor = Cursors.SizeNS;
				}
				else
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		return;
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		if (inwhite)
		{
			whitepanel.OnMouseUp(e);
			inwhite = false;
			return;
		}
		else
		{
			if (moving == true)
			{
				moving = false;
				// Two extra repaints, 200 ms apart, after the drag ends.
				refreshesleft = 2;
				timer.Start();
			}
		}
	}

	/// <summary>
	/// Nested panel sized from the white area; its doOnWhite hook is empty here and is called with
	/// the origin already at the white area.
	/// </summary>
	public class WhitePanel : Panel
	{
		public Rectangle rect;

		public Brush homebrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(85, 255, 155, 155));


		int mx;
		int my;
		bool moving = false;
		DesignPanel panele;

		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

		int refreshesleft = 0;

		public WhitePanel(DesignPanel paneletf)
		{
			panele = paneletf;

			float w = panele.whiteWmm;
			float h = panele.whiteHmm;


			// Computed once at construction, e.g. 148 mm → 296 px; later combo changes do not
			// resize it.
			this.Size = new Size((int)(w * Zoom), (int)(h * Zoom));

			// Ticks repaint the owning DesignPanel, not this panel.
			timer.Tick += (object o, EventArgs e) =>
			{
				if (refreshesleft > 0)
				{
					panele.Refresh();
					refreshesleft--;
					if (refreshesleft == 0) timer.Stop();
				}
			};
			timer.Interval = 200;
		}

		public void OnMouseMove(MouseEventArgs e)
		{
			if (!moving)
			{
			}
		}

		public void OnMouseUp(MouseEventArgs e)
		{
			if (!moving)
			{
			}
			else
			{
				moving = false;
				refreshesleft = 2;
			}
		}

		public virtual void doOnWhite(Graphics g)
		{
		}

	}
}
