/*
 * Holds two numeric combo boxes tied to the counts the parent form keeps through setNANT, getNA
 * and getNT, plus six hidden buttons that apply a mark code to the current text range. A change in
 * either combo writes the new pair to the parent, lowers the other combo when the pair passes its
 * paired limit, resizes the text panel, repaints panele and flags the form as edited.
 * prepcombohorizontal and prepcombovertical rebuild both lists for the two layouts, and
 * selectnumber turns a stored number back into a list index.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Drawing.Printing;

public class ControlPanel : Panel {

	MyForm par;

	public ComboBox comboNA=new ComboBox();
	public ComboBox comboNT=new ComboBox();
	public Button[] buttoneffects=new Button[6];
	public int combochangeticket=0;

	public ControlPanel(MyForm partf) {
		par=partf;
		BackColor=Color.SkyBlue;
		Label labelNA=new Label();
		Label labelNT=new Label();
		Controls.Add(labelNA);
			labelNA.Width=38;
		Controls.Add(labelNT);
			labelNT.Width=38;
		labelNA.Text="行内字数";
		labelNT.Text="頁内行数";
		comboNA.MaxDropDownItems=28;
		comboNT.MaxDropDownItems=42;
		// Every bound is shifted 112 px left, so labelNA starts at x=10, comboNA at 46, labelNT at
		// 95 and comboNT at 131.
		int xoffset=-112;//↑でコントロールを一々幅指定するのが面倒
		labelNA.SetBounds(xoffset+122,3,32,30);
		comboNA.SetBounds(xoffset+122+36,5,32,20);
		labelNT.SetBounds(xoffset+207,3,32,30);
		comboNT.SetBounds(xoffset+207+36,5,32,20);
		Controls.Add(labelNA);
		Controls.Add(labelNT);
		Controls.Add(comboNA);
		comboNA.Width=40;
		Controls.Add(comboNT);
		comboNT.Width=40;

		par.setNANT(26,20);
		prepcombohorizontal();

		comboNT.SelectedIndexChanged+=delegate(Object o,EventArgs e){
			try{
				// The blank separator items make int.Parse throw, and the catch puts the selection
				// back on the stored count.
				par.setNANT(par.getNA(),int.Parse(comboNT.SelectedItem.ToString()));
			}catch{
				selectnumber(comboNT,par.getNT());
			}
			// NT above 26 allows at most 13 for NA, above 20 at most 20, otherwise 26; with NT 30
			// and NA 20, comboNA drops to 13, which runs comboNA's handler before this one goes
			// on.
			int maxNA=26;
			if(par.getNT()>26)maxNA=13;
			else if(par.getNT()>20)maxNA=20;
			if(par.getNA()>maxNA)selectnumber(comboNA,maxNA);
			par.textpanel.rich.Select();
			par.textpanel.resize();
			selectnumber(comboNA,par.getNA());
			par.setNANT(int.Parse(comboNA.Text),int.Parse(comboNT.Text));
			par.panele.onsizechanged();
			par.panele.Invalidate();
			par.edited=true;
		};

		comboNA.SelectedIndexChanged+=delegate(Object o,EventArgs e){
			try{
				par.setNANT(int.Parse(comboNA.SelectedItem.ToString()),par.getNT());
			}catch{
				selectnumber(comboNA,par.getNA());
			}
			// Mirror of the NT table: NA above 20 caps NT at 20, above 13 at 26, otherwise 40; NA
			// 24 with NT 30 moves comboNT to 20.
			int maxNT=40;
			if(par.getNA()>20)maxNT=20;
			else if(par.getNA()>13)maxNT=26;
			if(par.getNT()>maxNT)selectnumber(comboNT,maxNT);
			par.textpanel.rich.Select();
			par.textpanel.resize();
			par.setNANT(int.Parse(comboNA.Text),int.Parse(comboNT.Text));
			par.panele.onsizechanged();
			par.panele.Invalidate();
			par.edited=true;
		};

		string[] marktexts={" ","﹅","﹆","•","◦","―"};
		// Each button text pairs with the code at the same index, so the first button applies code
		// 0.
		int[] ieffects={ 0, 2, 4, 6, 8, 1 };
		for(int a=0;a<buttoneffects.Length;a++){
			buttoneffects[a]=new Button();
			buttoneffects[a].SetBounds(240+a*30,4,25,22);
			buttoneffects[a].Text=marktexts[a];
			buttoneffects[a].Font=new Font("MS UI Gothic",14);
			buttoneffects[a].Visible=false;
			buttoneffects[a].Click+=delegate(Object o,EventArgs e){
				par.edited=true;
				// The handler finds its button by comparing the sender with each array entry
				// rather than reading the loop variable.
				for(int b=0;b<buttoneffects.Length;b++)if(o==buttoneffects[b]){
					par.textbank.regionallysetmodi(ieffects[b]);
					par.textbank.setcursori(par.textbank._iR);
					par.textpanel.overpanel.Refresh();
					hideeffectbuttons();
					par.textpanel.rich.Select();
					return;
				}
			};
			Controls.Add(buttoneffects[a]);
		}
	}

	public void showeffectbuttons(){
		for(int a=0;a<buttoneffects.Length;a++){
			buttoneffects[a].Visible=true;
		}
	}

	public void hideeffectbuttons(){
		for(int a=0;a<buttoneffects.Length;a++){
			buttoneffects[a].Visible=false;
		}
	}

	public void prepcombohorizontal(){
		comboNT.Items.Clear();
		comboNA.Items.Clear();
		// Blank entries go in before 26 and 20, the same thresholds the NA limit uses; the NA list
		// likewise splits before 20 and 13.
		for(int a=40;a>=2;a--){
			if(a==26||a==20)comboNT.Items.Add("");
			comboNT.Items.Add(a.ToString());
		}

		for(int a=26;a>=2;a--){
			if(a==20||a==13)comboNA.Items.Add("");
			comboNA.Items.Add(a.ToString());
		}

		selectnumber(comboNT,par.getNT());
		selectnumber(comboNA,par.getNA());
		if(par.textpanel!=null){
			if(par.menu_Mode_Design.Checked)return;//編集後 resize がページトップに戻るのを防ぐ
			par.textpanel.vscr.setbase(0);
		}
		par.setNANT(int.Parse(comboNA.Text),int.Parse(comboNT.Text));
	}

	public void prepcombovertical(){
		comboNT.Items.Clear();
		comboNA.Items.Clear();
		for(int a=26;a>=2;a--)comboNT.Items.Add(a.ToString());
		for(int a=20;a>=2;a--)comboNA.Items.Add(a.ToString());
		// The vertical lists have no blanks and stop at 26 and 20, so a larger stored pair is
		// reset to NA 20 and NT 26 before selecting.
		if(par.getNT()>26||par.getNA()>20)par.setNANT(20,26);

		selectnumber(comboNT,par.getNT());
		selectnumber(comboNA,par.getNA());
		if(par.menu_Mode_Design.Checked)return;//編集後 resize がページトップに戻るのを防ぐ
		par.textpanel.hscr.setbase(0);

		par.setNANT(int.Parse(comboNA.Text),int.Parse(comboNT.Text));
	}

	/// <summary>
	/// Parses every item, treating a blank as 0, and selects the last index whose value equals ntf;
	/// when nothing matches the selection is left as it was.
	/// </summary>
	void selectnumber(ComboBox combo,int ntf){
		for(int a=0;a<combo.Items.Count;a++){
			string strt=combo.Items[a].ToString();
			int imem=0;
			try{imem=int.Parse(strt);}catch{}
			if(imem==ntf){combo.SelectedIndex=a;}
		}
	}
}
