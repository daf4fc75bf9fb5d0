/*
 * Draws a scroll bar as a panel with two square end buttons and a thumb, horizontal when wider
 * than tall and vertical otherwise. The logical position bas, total whole and visible view map to
 * pixel values pbase and pview inside a track pwhole pixels long. Setters go through _setcode,
 * which clamps and raises BaseChangedByCode; arrow clicks, track clicks and drags raise
 * BaseChangedMechanical; both paths then raise BaseChangedAnyway and place the thumb with _setM,
 * and setinverse flips the direction.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class Scroll:Panel {
	// 独自イベントハンドラ

	public delegate void HandlerOI(Object o,int arg);

	public event HandlerOI BaseChangedAnyway;
	public event HandlerOI BaseChangedMechanical; // User's Way
	public event HandlerOI BaseChangedByCode;

	/// <summary>
	/// Subscribed in the constructor so each of the three events has a handler whenever it is
	/// raised.
	/// </summary>
	protected void OnBaseChangedAnyway(Object o,int i){;}
	protected void OnBaseChangedMechanical(Object o,int i){;}
	protected void OnBaseChangedByCode(Object o,int i){;}

	/// <summary>
	/// Bar thickness, also the side of each square end button.
	/// </summary>
	int Q;

	/// <summary>
	/// Track length in pixels between the end buttons; pview is the thumb length.
	/// </summary>
	int pwhole;
	int pview;

// new Events

	protected override void OnSizeChanged(EventArgs e){
		if(this.Width<15)this.Width=15;
		if(this.Height<15)this.Height=15;
		_setwhkernel();
	}

	protected override void OnMove(EventArgs e){
		base.OnMove(e);
	}

// fields and constant methods

	int bas=0;
	int whole=100;
	int view=0;
	int largechange=10;
	int pbase=0;
	bool inversef=false;

	public void setbase(double itf){
		bas=(int)Math.Floor(itf);
		_setcode();
	}

	public int getbase(){
		return bas;
	}

	public void setwhole(double itf){
		whole=(int)itf;
		_setcode();
	}

	public int getwhole(){
		return whole;
	}

	public void setview(double itf){
		view=(int)itf;
		_setcode();
	}

	public int getview(){
		return view;
	}

	public void setlargeChange(double itf){
		largechange=(int)itf;
	}

	public void setinverse(bool f){
		inversef=f;
		_setM();
	}

	public void setx(int itf){
		this.Location=new Point(itf,this.Location.Y);
	}

	public void sety(int itf){
		this.Location=new Point(this.Location.X,itf);
	}

	public void setw(int itf){
		setwh(itf,this.Height);
	}

	public void seth(int itf){
		setwh(this.Width,itf);
	}

// scroll bar => clients

	bool dragging=false;
	int devipivot=0;//pointing deviation from pivot

	Panel btfrom = new Panel();
	Panel btto = new Panel();
	Panel btM = new Panel();
	PaintEventHandler paintfrom,paintto,paintM;

// constuctor

	public Scroll() {
		BackColor=Color.LightGray;
		Controls.AddRange(new Control[]{btfrom,btto,btM});
		btfrom.BackColor=btto.BackColor=btM.BackColor=Color.White;

		this.BaseChangedAnyway+=OnBaseChangedAnyway;
		this.BaseChangedMechanical+=OnBaseChangedMechanical;
		this.BaseChangedByCode+=OnBaseChangedByCode;

		_setwhkernel();

		btfrom.Click+=delegate(Object o,EventArgs e){
			// Arrows move by one unit; btto clamps to whole-view and then to 0, covering a view
			// larger than whole.
			bas--;
			if(bas<0)bas=0;
			_setmechanical();
		};

		btto.Click+=delegate(Object o,EventArgs e){
			bas++;
			if(bas>whole-view)bas=whole-view;
			if(bas < 0)bas=0;
			_setmechanical();
		};

		this.MouseDown+=delegate(Object o,MouseEventArgs e){
			int pnt;
			// The click point is measured from the track start and mirrored under inverse; past
			// pbase it pages forward by largechange, else back, so whole 100, view 20, bas 75 and
			// largechange 10 clamp to 80.
			if(this.Width > this.Height)pnt=e.X-Q;else pnt=e.Y-Q;
			if(inversef)pnt=pwhole-pnt;
			if(pnt > pbase){
				bas+=largechange;
				if(bas>whole-view)bas=whole-view;
			}else{
				bas-=largechange;
				if(bas < 0)bas=0;
			}
			_setmechanical();
			//代理コールでやるイベントが他と一緒にemitされていくので、bugはない
		};

		btM.MouseDown+=delegate(Object o,MouseEventArgs edummy){
			Point p = Control.MousePosition;
			int pos=p.X;
			if(this.Width<this.Height)pos=p.Y;
			// Under inverse the coordinate is negated here and in _shift, so the same subtraction
			// gives the offset.
			if(inversef)devipivot=-pos-pbase;
			else devipivot=pos-pbase;
			dragging=true;
		};

		// Every part forwards moves, so a drag continues after the pointer leaves the thumb, and
		// screen ends it once no button is held.
		btfrom.MouseMove+=delegate(Object o,MouseEventArgs e){
			screen(e);
			_shift(e);//mouse moveよりclickが猶予で優越している気がするので
		};
		btto.MouseMove+=delegate(Object o,MouseEventArgs e){
			screen(e);
			_shift(e);
		};
		this.MouseMove+=delegate(Object o,MouseEventArgs e){
			screen(e);
			_shift(e);
		};
		btM.MouseMove+=delegate(Object o,MouseEventArgs e/*indispensable*/){
			screen(e);
			_shift(e);
		};
		btM.MouseUp+=delegate(Object o,MouseEventArgs e){
			_shift(e);
		};
	}

// private constant methods

	void setwh(int wtf,int htf){
		this.Width=wtf;
		this.Height=htf;
		if(wtf<15)this.Width=15;
		if(htf<15)this.Height=15;
		_setwhkernel();
	}

	void screen(MouseEventArgs e){
		if(e.Button==MouseButtons.None)dragging=false;
	}

	void _shift(MouseEventArgs edummy){
		Point p=Control.MousePosition;
		if(!dragging)return;
		int x=p.X;
		if(this.Width<this.Height)x=p.Y;
		if(inversef)x=-x;
		//pbaseを直撃するのではなく間接的にbaseに伝達するのが論理的。
		//pviewも直撃のinputはできない。pbaseへ溜まる値を徐々に蓄えてくメソッドdelta位あれば問題解決。
		int delta=x-pbase;
		// This reduces to x minus devipivot, keeping the grab point under the pointer; with a free
		// room of 100 and whole-view 80, pbase 50 gives bas 40.
		pbase=pbase+delta-devipivot;
		if(pbase>_proomtot())pbase=_proomtot();
		if(pbase<0)pbase=0;
		if(_proomtot()==0)bas=0;else bas=pbase*(whole-view)/_proomtot();

		BaseChangedMechanical(this,bas);
		BaseChangedAnyway(this,bas);
		_setM();
	}

	void _setmechanical(){
		// Inverse of the drag mapping: bas 40 with room 100 and whole-view 80 gives pbase 50.
		if(whole-view==0)pbase=0;else pbase=bas*_proomtot()/(whole-view);
		BaseChangedMechanical(this,bas);
		BaseChangedAnyway(this,bas);
		_setM();
	}

	void _setwhkernel(){
		// Runs on every resize and the end buttons may swap roles under inverse, so both old
		// painters come off both buttons before new ones attach.
		btfrom.Paint-=paintfrom;btto.Paint-=paintfrom;btfrom.Paint-=paintto;btto.Paint-=paintto;
		if(this.Width > this.Height){
			Q=this.Height;
			// A 200 by 15 bar gives Q 15 and a 170 px track.
			pwhole=this.Width-Q-Q;
			Panel frompanel=btfrom;
			Panel topanel=btto;
			if(inversef){topanel=btfrom;frompanel=btto;}
			frompanel.SetBounds(0,0,Q,Q);
			topanel.SetBounds(pwhole+Q,0,Q,Q);
			frompanel.Paint+=paintfrom=delegate(Object o,PaintEventArgs e){
				Graphics g=e.Graphics;
				g.Clear(Color.White);
				Pen pn=Pens.Black;
				g.DrawLine(pn,Q/4,Q/2,Q/2,Q*3/4);
				g.DrawLine(pn,Q/4,Q/2,Q/2,Q/4);
			};
			topanel.Paint+=paintto=delegate(Object o,PaintEventArgs e){
				Graphics g=e.Graphics;
				g.Clear(Color.White);
				Pen pn=Pens.Black;
				g.DrawLine(pn,Q*3/4,Q/2,Q/2,Q*3/4);
				g.DrawLine(pn,Q*3/4,Q/2,Q/2,Q/4);
			};
		}else{
			Q=this.Width;
			pwhole=this.Height-Q-Q;
			Panel frompanel=btfrom;
			Panel topanel=btto;
			if(inversef){topanel=btfrom;frompanel=btto;}
			frompanel.SetBounds(0,0,Q,Q);
			topanel.SetBounds(0,pwhole+Q,Q,Q);
			frompanel.Paint+=paintfrom=delegate(Object o,PaintEventArgs e){
				Graphics g=e.Graphics;
				g.Clear(Color.White);
				Pen pn=Pens.Black;
				g.DrawLine(pn,Q/4,Q/2,Q/2,Q/4);
				g.DrawLine(pn,Q*3/4,Q/2,Q/2,Q/4);
			};
			topanel.Paint+=paintto=delegate(Object o,PaintEventArgs e){
				Graphics g=e.Graphics;
				g.Clear(Color.White);
				Pen pn=Pens.Black;
				g.DrawLine(pn,Q/4,Q/2,Q/2,Q*3/4);
				g.DrawLine(pn,Q*3/4,Q/2,Q/2,Q*3/4);
			};
		}

		_setcode();
	}

	void _setcode(){
		if(bas>whole-view)bas=whole-view;
		if(bas < 0)bas=0;
		// pview is set before pbase because _proomtot depends on it; a 170 px track with whole 100
		// and view 20 gives 34 px, kept between 15 and the track length.
		pview=pwhole*view/whole;
		if(pview<15)pview=15;
		if(pview>pwhole)pview=pwhole;

		if(whole-view==0)pbase=0;else pbase=bas*_proomtot()/(whole-view);

		BaseChangedByCode(this,bas);
		BaseChangedAnyway(this,bas);
		_setM();


	}

	void _setM(){
		if(this.Width>this.Height){
			// Under inverse the thumb is measured back from the far button.
			if(inversef)btM.SetBounds(pwhole+Q-pbase-pview,0,pview,Q);
			else btM.SetBounds(Q+pbase,0,pview,Q);
		}else{
			if(inversef)btM.SetBounds(0,pwhole+Q-pbase-pview,Q,pview);
			else btM.SetBounds(0,Q+pbase,Q,pview);
		}
		// The previous painter is removed so only one stays attached.
		btM.Paint-=paintM;
		btM.Paint+=paintM=delegate(Object o,PaintEventArgs e){
			Graphics g=e.Graphics;
			g.Clear(Color.White);
			Pen pn=Pens.Gray;
			g.DrawRectangle(pn,0,0,btM.Width-2,btM.Height-2);
		};
	}

	int _proomtot(){
		// Free travel for the thumb, never negative.
		int tt=pwhole-pview;
		if(tt<0)tt=0;
		return tt;
	}
}
