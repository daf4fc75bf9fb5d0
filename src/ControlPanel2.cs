/*
 * Holds combo boxes for font point size, two millimetre spacings kept as SA and ST, and a page
 * number, plus two small modal forms. A size change rebuilds the SA and ST lists from lower bounds
 * proportional to the size, keeping earlier choices when they still appear; an SA change rebuilds
 * ST from both size and SA; ST changes push the pair to the parent. The constructor's order of
 * subscribing and selecting decides which handlers fire during setup, and handlers stop early
 * while textpanel is null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Printing;

public class ControlPanel2 : Panel{

	MyForm par;
	public ComboBox comboSF = new ComboBox();
	public ComboBox comboSA = new ComboBox();
	public ComboBox comboST = new ComboBox();
	public ComboBox comboP=new ComboBox();

	public ControlPanel2(MyForm partf) {
		par=partf;
		BackColor=Color.Coral;

		decimal hbyw=0.65m;

		Label labelSF=new Label();
		labelSF.SetBounds(10,3,39,30);
		labelSF.Text="フォント(Point)";
		comboSF.SetBounds(50,5,38,20);
			// Items run from "6" to "24", so index 8 chosen below is "14".
			for(int a=6;a<=72/3;a++){
				comboSF.Items.Add(a.ToString());
			}
			comboSF.MaxDropDownItems=24+14;
		// These placeholder "0" items give the font handler a non-null SelectedItem to read on its
		// first run.
		comboSA.Items.Add("0");
		comboSA.SelectedIndex=0;
		comboST.Items.Add("0");
		comboST.SelectedIndex=0;

		comboSF.SelectedIndexChanged+=delegate(Object o,EventArgs e){
			decimal fsize=decimal.Parse((string)comboSF.SelectedItem);
			if(par.textpanel!=null)par.textpanel.setfsize((string)comboSF.SelectedItem);

			string SAprevious=comboSA.SelectedItem.ToString();
			bool isfounded=false;
			comboSA.Items.Clear();
			// Entries are half steps, a*0.5, up to 12; for size 14 SAfirst is (int)(1+9.24)=10, so
			// the list runs 5, 5.5 up to 12.
			int SAfirst=(int)(1+0.33m*fsize*2);
			for(int a=SAfirst;2*a<=48;a++){
				string SAitem=(a*0.5).ToString();
				comboSA.Items.Add(SAitem);
				if(SAitem==SAprevious)isfounded=true;
			}
			if(isfounded)comboSA.SelectedItem=SAprevious;
			else comboSA.SelectedIndex=1;

			string STprevious=comboST.SelectedItem.ToString();
			isfounded=false;
			comboST.Items.Clear();
			decimal SA=decimal.Parse((string)comboSA.SelectedItem);
			// For size 14 STfirst is (int)(1+18.2)=19, giving 9.5 up to 24, and the fallback at
			// index 5 picks 12.
			int STfirst=(int)(1+hbyw*fsize*2);
			for(int a=STfirst;a<=48;a++){
				string STitem=(a*0.5).ToString();
				comboST.Items.Add(STitem);
				if(STitem==STprevious)isfounded=true;
			}
			if(isfounded)comboST.SelectedItem=STprevious;
			else comboST.SelectedIndex=5;
			if(par.textpanel==null)return;
			par.textpanel.rich.Select();
			par.textpanel.setfontdesign();
			par.panele.onsizechanged();par.panele.Invalidate();
			par.edited=true;
		};
		Controls.Add(labelSF);
		Controls.Add(comboSF);

		Label labelSA=new Label();
		labelSA.Text="歩幅(mm)";

		// The font handler runs here while the SA and ST handlers are not yet subscribed, so only
		// lists and selections change.
		comboSF.SelectedIndex=8;//FontFrmNameがどこかの時点で有効になるはずなのでそういう順番でプログラムを書くことが必要



		comboSA.SelectedIndexChanged+=delegate(Object o,EventArgs e){
			decimal SA=decimal.Parse(comboSA.SelectedItem.ToString());
			string STprevious=comboST.SelectedItem.ToString();
			bool isfounded=false;
			comboST.Items.Clear();
			decimal fsize=decimal.Parse((string)comboSF.SelectedItem);
			// Here the size factor is 0.65*1.1 and SA sets a floor: for size 14 and SA 6, STfirst
			// is 11 and STfirstmin is ceil(8.4)=9, so the list starts at 5.5.
			int STfirst=(int)(1+hbyw*fsize*1.1m);
			int STfirstmin=(int)Math.Ceiling(1.4m*SA);
			if(STfirst<STfirstmin)STfirst=STfirstmin;
			for(int a=STfirst;a<=48;a++){
				string STitem=(a*0.5).ToString();
				comboST.Items.Add(STitem);
				if(STitem==STprevious)isfounded=true;
			}
			if(isfounded)comboST.SelectedItem=STprevious;
			else comboST.SelectedIndex=0;
			if(par.textpanel==null)return;
			par.textpanel.rich.Select();
			par.textpanel.setfontdesign();
			par.setSAST(decimal.Parse(comboSA.Text),decimal.Parse(comboST.Text));
			par.panele.onsizechanged();par.panele.Invalidate();
			par.edited=true;
		};
		// Now subscribed, so this runs the SA handler: with size 14 the third entry is 6 and ST is
		// rebuilt from 5.5.
		comboSA.SelectedIndex=2;
		comboST.SelectedIndexChanged+=delegate(Object o,EventArgs e){
			if(par.textpanel==null)return;
			par.textpanel.setfontdesign();
			par.textpanel.resize();
			par.textpanel.rich.Select();
			par.setSAST(decimal.Parse(comboSA.Text),decimal.Parse(comboST.Text));
			par.panele.onsizechanged();
			par.panele.Invalidate();
			par.edited=true;
		};
		comboST.SelectedIndex=5;//invokeしないと例えば4とかが入っても5に強制されてしまう(ST最小は6.5と思う)
		// The handlers return before setSAST while textpanel is null, so the starting pair is
		// written directly; with size 14 it is SA 6 and ST 8, the sixth entry of the list from
		// 5.5.
		par.setSAST(decimal.Parse(comboSA.SelectedItem.ToString()),decimal.Parse(comboST.SelectedItem.ToString()));

		Label labelST=new Label();

		labelSA.SetBounds(110,3,39,30);
		comboSA.SetBounds(150,5,44,20);
		labelST.SetBounds(210,3,39,30);
		comboST.SetBounds(250,5,44,20);

		labelST.Text="行幅(mm)";

		comboSA.MaxDropDownItems=88;
		comboST.MaxDropDownItems=44;

		Controls.Add(labelSA);
		Controls.Add(labelST);
		Controls.Add(comboSA);
		Controls.Add(comboST);

		Label labelP=new Label();
		labelP.Text="ページ";
		labelP.SetBounds(310,3,39,30);
		comboP.SetBounds(350,5,44,20);
		comboP.MaxDropDownItems=100;

		// The page list is fixed at 1 to 30, and its handler only redraws without writing anything
		// to the parent.
		for(int a=1;a<=30;a++){
			comboP.Items.Add(a.ToString());
		}
		comboP.SelectedIndexChanged+=delegate(Object o,EventArgs e){
			if(par.textpanel==null)return;
			par.textpanel.setfontdesign();
			par.textpanel.rich.Select();
			par.panele.Invalidate();
		};//↓これでtextpanel==nullも吸収できる
		comboP.SelectedIndex=0;
		Controls.Add(labelP);

		Controls.Add(comboP);
	}
}

/// <summary>
/// Save prompt showing the given text; each button carries a DialogResult, so when the form is
/// shown modally a click closes it and reports OK or Cancel.
/// </summary>
public class DialogBoxCheckRetain:Form {
	Button button1;
	Button button2;
	Label label1;

	public DialogBoxCheckRetain(string strinquire) {
		button1=new Button();
		button2=new Button();
		label1=new Label();

// button1

		button1.DialogResult=DialogResult.OK;
		button1.Location=new System.Drawing.Point(48,48);
		button1.Name="button1";
		button1.TabIndex=0;
		button1.Text="保存する";

// button2

		button2.DialogResult=System.Windows.Forms.DialogResult.Cancel;
		button2.Location=new System.Drawing.Point(168,48);
		button2.Name="button2";
		button2.TabIndex=1;
		button2.Text="保存しない";

// label1

		label1.Location=new System.Drawing.Point(72,16);
		label1.Name="label1";
		label1.Size=new System.Drawing.Size(216,23);
		label1.TabIndex=2;
		label1.Text=strinquire;

// DialogBoxCheckRetain

		AutoScaleBaseSize=new System.Drawing.Size(5,12);
		ClientSize=new System.Drawing.Size(292,85);
		Controls.AddRange
			(new System.Windows.Forms.Control[] {label1,button2,button1});
		Text="保存";
		MinimizeBox=MaximizeBox=false;
	}
}

/// <summary>
/// Page range form whose two text boxes are public so the caller reads them after OK; their
/// contents are not checked here.
/// </summary>
public class DialogBoxPages:Form {
	public TextBox tbfirst;
	public TextBox tblast;

	public DialogBoxPages(MyForm partf) {

	// label1

		Label label1=new Label();
		label1.SetBounds(30,32,80,16);
		label1.Text="開始ページ";
		Controls.Add(label1);

		tbfirst=new TextBox();
		tbfirst.SetBounds(120,32,100,16);
		tbfirst.Text="1";

	// label2

		Label label2=new Label();
		label2.SetBounds(30,62,80,16);
		label2.Text="終了ページ";
		Controls.Add(label2);

		tblast=new TextBox();
		tblast.SetBounds(120,62,100,16);
		// The last page defaults to the number of entries in textbank.pls.
		tblast.Text=partf.textbank.pls.Count.ToString();


	//Button1

		Button button1=new Button();
		button1.Location=new Point(30,92);
		button1.Text="OK";
		button1.DialogResult=DialogResult.OK;
		Controls.Add(button1);

	//button2

		Button button2=new Button();
		button2.Location=new Point(190,92);
		button2.Text="Cancel";
		button2.DialogResult=DialogResult.Cancel;
		Controls.Add(button2);


		ClientSize=new Size(320,129);
		Controls.AddRange(new Control[] {tbfirst,tblast});
		Text="印刷ページ範囲";
		MinimizeBox=MaximizeBox=false;
	}
}
